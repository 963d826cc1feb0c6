/*
 * Holds one name and value pair and renders it as the name followed by the value in parentheses,
 * for example a(1).
 */
namespace App.Metadata
{
	[SmartAssembly.SmartExceptionsCore.TypeId(672)]
    internal sealed class MarkupAttribute
	{
		private string name;
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		private string value;
		public string Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public override string ToString()
		{
			return this.Name + "(" + this.Value + ")";
		}
	}
}
