/*
 * Describes a resource whose bytes are held in memory, identified by its name and owning module.
 * Ordering, equality and hashing accept any IResource, so instances compare against other resource
 * kinds by the same two keys.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(856)]
    public sealed class EmbeddedResource : IEmbeddedResource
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

		private byte[] value;
		public byte[] Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public int CompareTo(object obj)
		{
			IResource resource = obj as IResource;
			if (resource != null)
			{
				// Sorts by name first; the module only breaks ties between equal names.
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
			// Visibility and Value take no part in equality.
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

		/// <summary>
		/// Hashing only the name stays consistent with Equals, since two equal resources must
		/// already share a name.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}

        public override string ToString()
        {
            return this.Name;
        }
	}
}
