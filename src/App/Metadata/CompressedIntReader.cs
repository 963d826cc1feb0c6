using System;

namespace App.Metadata
{
	/// <summary>
	/// Reads blocks of the metadata heaps: a blob whose length is a compressed integer at its
	/// start, or a block of a given length.
	/// </summary>
	internal static class CompressedIntReader
	{
		public static byte[] ReadBlock(byte[] heap, int offset)
		{
			ByteReader reader = new ByteReader(heap, offset);
			return reader.ReadBytes(reader.Length);
		}

		public static byte[] ReadBlock(byte[] heap, int offset, int length)
		{
			byte[] block = new byte[length];
			Buffer.BlockCopy(heap, offset, block, 0, length);
			return block;
		}

		/// <summary>
		/// The first byte of a blob, after its length.
		/// </summary>
		public static byte ReadBlobByte(byte[] heap, int offset)
		{
			return new ByteReader(heap, offset).ReadByte();
		}
	}
}
