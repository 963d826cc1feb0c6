/*
 * Holds a PE file's section headers in order, either read back to back from a reader or grown one
 * at a time. It writes them out as a table and maps addresses to file offsets by asking each
 * header in turn.
 */
namespace App.Metadata {
	using System;
	using System.IO;

	internal sealed class ImageSectionCollection
	{
		private SectionHeader[] sections;

		public ImageSectionCollection()
		{
			this.sections = new SectionHeader[0];
		}

		public ImageSectionCollection(BinaryReader reader, int count)
		{
			int index; SectionHeader section;
			// A negative count makes the array allocation throw OverflowException; each header
			// reads 40 bytes.
			this.sections = new SectionHeader[count];
			for(index = 0; index < count; index++)
			{
				section = new SectionHeader(reader);
				this.sections[index] = section;
			}
		}

		public void Write(BinaryWriter writer)
		{
			int index;
			for(index = 0; index < this.sections.Length; index++)
				this.sections[index].Write(writer);
		}

		public void Add(SectionHeader section)
		{
			SectionHeader[] items;
			// Each Add copies the whole array into one a slot longer, keeping insertion order,
			// which is the order Write emits.
			items = new SectionHeader[unchecked(this.sections.Length + 1)];
			Array.Copy(this.sections, items, this.sections.Length);
			items[this.sections.Length] = section;
			this.sections = items;
		}

		public int Count
		{
			get
			{
				return this.sections.Length;
			}
		}
		public SectionHeader this[int index]
		{
			get
			{
				return this.sections[index];
			}
		}
		public SectionHeader this[string name]
		{
			get
			{
				int index;
				for(index = 0; index < this.sections.Length; index++)
				{
					// Name matching is exact and the first match wins; an unknown name returns
					// null rather than throwing.
					if(this.sections[index].Name == name)
						return this.sections[index];
				}
				return null;
			}
		}

		/// <summary>
		/// The file offset of an address, from the first section that holds it; -1 when none
		/// does.
		/// </summary>
		public int ToFileOffset(uint address)
		{
			int index, offset;
			for(index = 0; index < this.sections.Length; index++)
			{
				offset = this.sections[index].GetFileOffset(address);
				if(offset != -1)
					return offset;
			}
			return -1;
		}

		/// <summary>
		/// The byte size of the section table: 40 bytes a section.
		/// </summary>
		public int GetSize()
		{
			// Three sections take 120 bytes.
			return this.sections.Length * 40;
		}

		public bool ContainsAddress(uint address)
		{
			int index; SectionHeader section;
			for(index = 0; index < this.sections.Length; index++)
			{
				section = this.sections[index];
				if(section.GetFileOffset(address) != -1)
					return true;
			}
			return false;
		}
	}
}
