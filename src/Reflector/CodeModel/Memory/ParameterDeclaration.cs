/*
 * Describes one method parameter by name, type and custom attributes, and prints as the type text,
 * a space, then the name.
 */
using System;
using System.IO;
using System.Globalization;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(913)]
    public sealed class ParameterDeclaration : IParameterDeclaration
	{
		/// <summary>
		/// A declaration is already its own resolved form, so resolving returns this instance.
		/// </summary>
		public IParameterDeclaration Resolve()
		{
			return this;
		}

		private ICustomAttributeCollection attributes;
		public ICustomAttributeCollection Attributes
		{
			get
			{
				// The collection is created lazily, so parameters without attributes allocate none
				// while callers still never see null.
				if (this.attributes == null) this.attributes = new CustomAttributeCollection();
				return this.attributes;
			}
		}

		private string name;
		public string Name
		{
			get { return this.name; }
			set { if (this.name != value) this.name = value; }
		}

		private IType type;
		public IType ParameterType
		{
			get { return this.type; }
			set { if (this.type != value) this.type = value; }
		}

		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(this.ParameterType.ToString());
				writer.Write(" ");
				writer.Write(this.Name.ToString());
				return writer.ToString();
			}
		}
	}
}
