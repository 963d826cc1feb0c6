/*
 * Walks every type declaration, nested types included, either in a set of modules or in a preset
 * list, and reports how far it has got. MoveNext loads one module at a time into the types list.
 * It adds each top-level type followed, depth first, by its nested types, and steps through that
 * list before moving on. A preset list is marked by a modules array holding one null entry, which
 * Reset uses to keep the list.
 */
using System.Collections;

using Reflector.CodeModel;

namespace Configuration2
{
	internal sealed class TypeEnumerator : IEnumerator, IItemCounter
	{
		private int modules_index;
		private IModule[] modules;
		private int types_index;
		private ArrayList types;

		public TypeEnumerator(IAssembly[] assemblies)
		{
			ArrayList aux = new ArrayList();
			
			foreach (IAssembly item in assemblies)
			{
				aux.AddRange(item.Modules);
			}

            this.modules = new IModule[aux.Count];
			aux.CopyTo(this.modules);
		
			this.Reset();
		}

		public TypeEnumerator(IModule[] modules)
		{
			this.modules = modules;
			this.Reset();
		}

		public TypeEnumerator(ITypeDeclaration[] types)
		{
			this.modules = new IModule[1];
			this.types = new ArrayList(0);
            this.types.AddRange(types);
            this.Reset();
		}

		/// <summary>
		/// How far the walk has got, in percent: the share of the modules already started, or
		/// of the preset types already passed.
		/// </summary>
		public int GetCount()
		{
			if (this.modules.Length == 1 && this.modules[0] == null)
			{
				// With 4 preset types and types_index at 1, the result is (1 + 1) * 100 / 4 = 50.
				return (this.types.Count == 0) ? 100 : ((this.types_index + 1) * 100) / this.types.Count;
			}
			return (this.modules.Length == 0) ? 100 : ((this.modules_index + 1) * 100) / this.modules.Length;
		}

		#region IEnumerator Members
		public void Reset()
		{
			if (this.modules != null && this.modules.Length == 1 && this.modules[0] == null)
			{
				this.modules_index = 0;
			}
			else
			{
				this.modules_index = -1;
				this.types = null;
			}

			this.types_index = -1;
		}

		public bool MoveNext()
		{
			// The loop keeps loading modules until one has a type left to return, so modules with
			// no types are passed over.
			while (this.types == null || this.types_index + 1 >= this.types.Count)
			{
				//  go to next module
				if (this.modules_index + 1 < this.modules.Length)
				{
					this.modules_index++;

					IModule module = this.modules[this.modules_index];
                    if (module == null)
                    {
                        this.modules_index++;
                        return this.MoveNext();
                    }

					this.types_index = -1;
				
					this.types = new ArrayList(0);

					foreach (ITypeDeclaration type in module.Types)
					{
						this.types.Add(type);
						this.types.AddRange(this.Nested(type));
					}
				}
				else
				{
					return false;
				}
			}

			this.types_index++;
			return true;
		}

		public object Current
		{
			// Valid only after MoveNext has returned true. Before that the index is -1 or the list
			// is null, and reading it throws.
			get { return types[this.types_index]; }
		}

		private ICollection Nested(ITypeDeclaration type)
		{
			ArrayList aux = new ArrayList(0);
			
			foreach (ITypeDeclaration nested in type.NestedTypes)
			{
				aux.Add(nested);
				aux.AddRange(this.Nested(nested));
			}

			return aux;
		}
		#endregion
	}
}
