/*
 * Reads data that ships with or is handed to the add-in. One method returns the whole text of a
 * manifest resource in this assembly, or a fixed string-table entry if opening or reading it
 * throws. The other method turns a stream's bytes into a hex string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Fusion
{
	internal sealed class EmbeddedResourceReader
	{
		public static bool IsEnabled()
		{
			return false;
		}

		public static string ReadEmbeddedText()
		{
			string text;
			try
			{
				// A missing resource gives a null stream, so the StreamReader constructor throws,
				// and the catch below returns the fallback text instead.
				using (Stream manifestResourceStream = Assembly.GetAssembly(typeof(EmbeddedResourceReader)).GetManifestResourceStream(Resources2.StringTable.adu(7260)))
				{
					using (StreamReader streamReader = new StreamReader(manifestResourceStream))
					{
						text = streamReader.ReadToEnd();
					}
				}
			}
			catch (Exception)
			{
				text = Resources2.StringTable.adu(7305);
			}
			return text;
		}

		/// <summary>
		/// The bytes of the stream as hexadecimal digits, two for each byte, as add-in manifests
		/// hold their icon.
		/// </summary>
		public static string ReadStream(Stream stream)
		{
			StringBuilder builder = new StringBuilder();
			int value;
			// ReadByte returns -1 only at the end of the stream, so every byte from 0 to 255 is
			// appended. For example, bytes 0x0A 0xFF give "0AFF", and an empty stream gives an
			// empty string.
			while ((value = stream.ReadByte()) != -1)
			{
				builder.Append(value.ToString("X2", CultureInfo.InvariantCulture));
			}
			return builder.ToString();
		}
	}
}
