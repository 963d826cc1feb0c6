/*
 * Models a nested element with a name, an optional value, attributes and child elements, and
 * renders it as an indented text block opening with .custom. ToString recurses into children, so a
 * whole tree prints from its root.
 */
using System.Globalization;
using System.IO;

namespace App.Metadata
{
	[SmartAssembly.SmartExceptionsCore.TypeId(674)]
    internal sealed class MarkupElement
	{
		private ElementCollection children = new ElementCollection();
		public ElementCollection GetChildren()
		{
			return this.children;
		}

		private AttributeCollection attributes = new AttributeCollection();
		public AttributeCollection Attributes
		{
			get { return this.attributes; }
		}

		private string name = null;
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		private string value = null;
		public string Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(".custom ");
				writer.Write(this.Name);
				foreach (MarkupAttribute attribute in this.Attributes)
				{
					writer.Write(" ");
					writer.Write(attribute.ToString());
				}
				// Children take priority over Value: when any children exist, Value is not printed
				// at all.
				if (this.GetChildren().Count > 0)
				{
					writer.Write(" = ");
					writer.WriteLine();
					foreach (MarkupElement child in this.GetChildren())
					{
						// Each child is rendered by its own ToString and then split into lines, so
						// every line gains one more tab, including lines nested deeper; two levels
						// down gives two tabs.
						StringReader reader = new StringReader(child.ToString());
						while (reader.Peek() != -1)
						{
							writer.WriteLine("\t" + reader.ReadLine());
						}
					}
					writer.Write("\t// end of .custom " + this.Name + " = ");
					writer.WriteLine();
				}
				else if (this.Value != null)
				{
					writer.Write(" = ");
					writer.Write(this.Value);
					writer.Write("\t// end of .custom " + this.Name + " = ");
					writer.WriteLine();
				}
				else
				{
					writer.Write("\t// end of .custom");
					writer.WriteLine();
				}

				return writer.ToString();
			}
		}
	}
}
