/*
 * Holds one unmanaged resource entry: its type, name, language, code page and raw bytes. Only
 * ToString has logic.
 */
namespace Reflector.CodeModel.Memory
{
	using System;

	public sealed class UnmanagedResource : IUnmanagedResource
	{
		private object m_type;
		private object m_name;
		private int m_language;
		private int m_codePage;
		private byte[] m_value;

		public object Type
		{
			get
			{
				return this.m_type;
			}
			set
			{
				this.m_type = value;
			}
		}

		public object Name
		{
			get
			{
				return this.m_name;
			}
			set
			{
				this.m_name = value;
			}
		}

		public int Language
		{
			get
			{
				return this.m_language;
			}
			set
			{
				this.m_language = value;
			}
		}

		public int CodePage
		{
			get
			{
				return this.m_codePage;
			}
			set
			{
				this.m_codePage = value;
			}
		}

		public byte[] Value
		{
			get
			{
				return this.m_value;
			}
			set
			{
				this.m_value = value;
			}
		}

		public override string ToString()
		{
			// Renders the four identifying fields as "[type;name;language;codepage]", for example
			// "[t;n;0;0]", and leaves out the byte value. Type and Name must be non-null here.
			string[] strArray = new string[] { "[", this.m_type.ToString(), ";", this.m_name.ToString(), ";", this.m_language.ToString(), ";", this.m_codePage.ToString(), "]" };
			return string.Concat(strArray);
		}
	}
}
