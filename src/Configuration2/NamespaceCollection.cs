/*
 * Groups module-level types into Namespace objects held in a SortedList keyed by name, each
 * created on first use, and enumerates them in key order. Types whose Owner is not an IModule are
 * ignored.
 */
using System.Collections;

using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace Configuration2
{
	internal sealed class NamespaceCollection : IEnumerable
	{
		private SortedList namespaces = new SortedList();

		public IEnumerator GetEnumerator()
		{
			return this.namespaces.Values.GetEnumerator();
		}

		public void AddType(ITypeDeclaration typeDeclaration)
		{
			if (typeDeclaration.Owner is IModule)
			{
				INamespace nameSpace = this[typeDeclaration.Namespace];
				nameSpace.Types.Add(typeDeclaration);
			}
		}

		public INamespace this[string name]
		{
			get
			{
				// Null becomes the empty key, since SortedList rejects null keys.
				if (name == null)
				{
					name = string.Empty;
				}
				Namespace nameSpace = (Namespace) this.namespaces[name];
				if (nameSpace == null)
				{
					nameSpace = new Namespace();
					nameSpace.Name = name;
					this.namespaces.Add(name, nameSpace);
				}
				return nameSpace;
			}
		}
	}
}
