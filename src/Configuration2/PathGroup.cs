/*
 * Named group of assembly paths; Name starts empty and may change, while Locations is one
 * collection filled and edited in place.
 */
using System.Collections.Specialized;

namespace Configuration2
{
	internal sealed class PathGroup
	{
		private string name = string.Empty;
		private StringCollection locations = new StringCollection();

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public StringCollection Locations
		{
			get
			{
				return this.locations;
			}
		}
	}
}
