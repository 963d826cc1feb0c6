/*
 * Describes a resource stored in a separate file, recording the file's location, an offset and a
 * hash value alongside name, module and visibility. Only the name and module take part in ordering
 * and equality, as with in-memory resources, so a file resource and an embedded one with the same
 * name and module count as equal.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(870)]
    public sealed class FileResource : IFileResource
	{
		private IModule module;
		public IModule Module
		{
			get { return this.module; }
			set { this.module = value; }
		}

		private ResourceVisibility visibility;
		public ResourceVisibility Visibility
		{
			get { return this.visibility; }
			set { this.visibility = value; }
		}

		private string name;
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		private string location;
		public string Location
		{
			get { return this.location; }
			set { this.location = value; }
		}

		private int offset;
		public int Offset
		{
			get { return this.offset; }
			set { this.offset = value; }
		}

		private byte[] hashValue;
		public byte[] HashValue
		{
			get { return this.hashValue; }
			set { this.hashValue = value; }
		}

		public int CompareTo(object obj)
		{
			IResource resource = obj as IResource;
			if (resource != null)
			{
				// Ordering is by name, then by module when names tie; Location, Offset and
				// HashValue are ignored.
				int nameCompare = this.Name.CompareTo(resource.Name);
				if (nameCompare != 0) return nameCompare;

				int moduleCompare = this.Module.CompareTo(resource.Module);
				if (moduleCompare != 0) return moduleCompare;

				return 0;
			}
			else
			{
				throw new ArgumentException("obj is not IResource", "obj");
			}
		}

		public override bool Equals(object obj)
		{
			IResource resource = obj as IResource;
			if (resource != null)
			{
				if (!this.Name.Equals(resource.Name)) return false;
				if (!this.Module.Equals(resource.Module)) return false;
				return true;
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Only the name is hashed, which is consistent with Equals because Equals requires
			// matching names.
			return this.Name.GetHashCode();
		}

        public override string ToString()
        {
            return this.Name;
        }
	}
}
