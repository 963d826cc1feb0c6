/*
 * Wraps one instruction of a method body as an offset, a numeric code and a raw operand behind the
 * IInstruction interface. For a fixed set of codes, Value resolves the operand as a metadata token
 * through the owning method's reader, with the declaring type and method as generic context.
 * Equality, hashing and the text form build on Offset, Code and that resolved Value.
 */
using System;
using System.Globalization;
using System.IO;

using Reflector.CodeModel;

namespace App.Metadata
{
	internal sealed class ILInstruction : Reflector.CodeModel.IInstruction
	{
		private MethodDefinition method;
		private int offset;
		private int code;
		private object value;
		internal ILInstruction(MethodDefinition method, int offset, int code, object value)
		{
			this.method = method;
			this.offset = offset;
			this.code = code;
			this.value = value;
		}
		public int Offset
		{
			get {return this.offset;}
			set {this.offset = value;}
		}
		public int Code
		{
			get {return this.code;}
			set {this.code = value;}
		}
		public object Value
		{
			get
			{
				// Each listed code keeps its operand as a boxed int token, so unboxing another
				// operand type would throw.
				switch (this.code)
				{
					case 0x27:
					case 0x28:
					case 0x29:
					case 0x6F:
					case 0x70:
					case 0x71:
					case 0x74:
					case 0x75:
					case 0x79:
					case 0x7B:
					case 0x7C:
					case 0x7D:
					case 0x7E:
					case 0x7F:
					case 0x80:
					case 0x81:
					case 0x8C:
					case 0x8D:
					case 0x8F:
					case 0xA3:
					case 0xA4:
					case 0xA5:
					case 0xC2:
					case 0xC6:
					case 0xD0:
					case 0xFE06:
					case 0xFE07:
					case 0xFE15:
					case 0xFE16:
					case 0xFE1C:
					{
						return this.method.GetMetadataReader().ResolveToken((int) this.value, this.method.DeclaringType as IGenericArgumentProvider, this.method);
					}
					// A zero token is not resolved and comes back as boxed int 0.
					case 0x73:
					{
						int token = (int) this.value;
						
						return (token != 0) ? this.method.GetMetadataReader().ResolveToken(token, this.method.DeclaringType as IGenericArgumentProvider, this.method) : (object) 0;
					}
					default:
					{
						return this.value;
					}
				}
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			IInstruction instruction = obj as IInstruction;
			
			if (instruction != null)
			{
				if (!this.Offset.Equals(instruction.Offset))
				{
					return false;
				}
				
				if (!this.Code.Equals(instruction.Code))
				{
					return false;
				}
				
				// Both sides are resolved first, so tokens are compared as resolved objects.
				if ((this.Value == null && instruction.Value != null) || (this.Value != null && !this.Value.Equals(instruction.Value)))
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}
		public override int GetHashCode()
		{
			// Only Code and Offset are summed, and Equals requires both to match, so equal
			// instructions hash alike: code 3 at offset 16 gives 19.
			return this.Code.GetHashCode() + this.Offset.GetHashCode();
		}
		public override string ToString()
		{
			object value = this.Value;
			
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(SR.Offset);
				
				writer.Write(this.Offset.ToString("X4", CultureInfo.InvariantCulture));
				writer.Write(" : ");
				// Both numbers print as at least four uppercase hex digits: offset 26 prints as
				// 001A.
				writer.Write(this.code.ToString("X4"));
				
				if (value != null)
				{
					writer.Write(" ");
					writer.Write(value.ToString());
				}
				
				return writer.ToString();
			}
		}
	}
}
