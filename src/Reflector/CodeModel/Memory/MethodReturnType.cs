/*
 * Pairs a method's return type with its custom attributes; the attribute collection is created on
 * first access, so it is never null.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(903)]
    public sealed class MethodReturnType : IMethodReturnType
	{
		private IType type;
		public IType Type
		{
			get { return this.type; }
			set { if (this.type != value) this.type = value; }
		}

		private ICustomAttributeCollection attributes;
		public ICustomAttributeCollection Attributes
		{
			get
			{
				if (this.attributes == null) this.attributes = new CustomAttributeCollection();
				return this.attributes;
			}
		}
	}
}
