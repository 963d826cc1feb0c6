using System;
using System.IO;
using System.Reflection;

namespace Fusion
{
	internal sealed class EmbeddedResourceReader
	{
		public static bool IsEnabled()
		{
			return false;
		}

		/// <summary>
		/// Any failure, including a missing resource stream, yields a fixed fallback string instead
		/// of throwing.
		/// </summary>
		public static string ReadEmbeddedText()
		{
			string text;
			try
			{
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
	}
}
