/*
 * An in-memory namespace holding a name and a list of type declarations created on first use. Two
 * namespaces are equal when their names match and their types are equal pair by pair in the same
 * order; the hash uses the name only.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class Namespace : INamespace
	{
		private string name;

		private TypeDeclarationCollection types;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (name != value)
				{
					name = value;
				}
			}
		}

		public ITypeDeclarationCollection Types
		{
			get
			{
				if (types == null)
				{
					types = new TypeDeclarationCollection();
				}
				return types;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			INamespace other = obj as INamespace;
			if (other != null)
			{
				if (!Name.Equals(other.Name))
				{
					return false;
				}
				if (Types.Count != other.Types.Count)
				{
					return false;
				}
				for (int i = 0; i < Types.Count; i++)
				{
					if (!Types[i].Equals(other.Types[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override string ToString()
		{
			return name;
		}
	}

}
