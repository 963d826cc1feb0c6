/*
 * Names a module and resolves it within the assembly of its context module.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(906)]
    public sealed class ModuleReference : IModuleReference
	{
		public int CompareTo(object obj)
		{
			IModuleReference moduleRef = obj as IModuleReference;
			if (moduleRef != null)
			{
				// Ordering uses the culture-sensitive string comparison, while Resolve matches
				// names exactly with ordinal equality.
				return this.Name.CompareTo(moduleRef.Name);
			}
			else
			{
				throw new ArgumentException("obj is not IModuleReference", "obj");
			}
		}

		private string name;
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		private IModule context;
		public IModule Context
		{
			get { return this.context; }
			set { this.context = value; }
		}

		public IModule Resolve()
		{
			// Returns the first module of the context's assembly whose name matches, or null when
			// none does.
			IModuleCollection modules = this.Context.Assembly.Modules;
			for (int i = 0; i < modules.Count; i++)
			{
				if (this.name == modules[i].Name)
				{
					return modules[i];
				}
			}
			return null;
		}

        public override string ToString()
        {
            return this.Name;
        }
	}
}
