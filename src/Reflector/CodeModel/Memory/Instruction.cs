using System;
using System.Globalization;
using System.IO;

namespace Reflector.CodeModel.Memory
{
	/// <summary>
	/// Holds one IL instruction as an offset, an opcode number and an optional operand value.
	/// Equality compares all three, with a null Value matching only another null. The hash leaves
	/// Value out, which still keeps equal instructions hashing the same.
	/// </summary>
	public sealed class Instruction : IInstruction
	{
		public int Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
		}
		public int Code
		{
			get
			{
				return this.code;
			}
			set
			{
				this.code = value;
			}
		}
		public object Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			IInstruction instruction = obj as IInstruction;
			if(instruction != null)
			{
				if(!this.Offset.Equals(instruction.Offset))
					return false;

				if(!this.Code.Equals(instruction.Code))
					return false;

				if(this.Value == null ? instruction.Value != null : !this.Value.Equals(instruction.Value))
					return false;

				return true;
			}
			else
			{
				return false;
			}
		}
		public override int GetHashCode()
		{
			// The two ints are added, so different pairs can share a hash, for example offset 1
			// with code 2 and offset 2 with code 1.
			return this.Code.GetHashCode() + this.Offset.GetHashCode();
		}
		public override string ToString()
		{
			object value = this.Value;

			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write("IL_");
				// Offset and code print as four lowercase hex digits. For example, offset 26 and
				// code 42 with no value gives "IL_001a: 002a".
				writer.Write(this.offset.ToString("x4", CultureInfo.InvariantCulture));
				writer.Write(": ");
				writer.Write(this.code.ToString("x4", CultureInfo.InvariantCulture));

				if(value != null)
				{
					writer.Write(": ");
					writer.Write(value.ToString());
				}

				return writer.ToString();
			}
		}

		private int offset;
		private int code;
		private object value;
	}
}
