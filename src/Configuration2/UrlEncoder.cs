using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Resources2;

namespace Configuration2
{
    internal sealed partial class UrlEncoder
    {
        private UrlEncoder()
        {
        }

        /// <summary>
        /// Newline, quote, ampersand and angle brackets are escaped first, then the whole text is
        /// encoded as UTF-8 and passed through EncodeBytes. A null input returns null.
        /// </summary>
        private static string UrlEncode(string value)
        {
            if (value != null)
            {
                value = value.Replace("\n", "%0A").Replace("\"", "%22")
                    .Replace("&", "%26").Replace("<", "%3C").Replace(">", "%3E");
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(value);
                byte[] encoded = EncodeBytes(buffer, 0, buffer.Length);
                return System.Text.Encoding.ASCII.GetString(encoded);
            }
            return null;
        }

        /// <summary>
        /// Bytes outside printable ASCII (spaces, control characters and every byte of a
        /// non-ASCII character) become %XX; the rest, "%" included, stay as they are, so the
        /// escapes made before are kept.
        /// </summary>
        private static byte[] EncodeBytes(byte[] bytes, int offset, int count)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            for (int index = offset; index < offset + count; index++)
            {
                if (bytes[index] > 0x20 && bytes[index] < 0x7F)
                {
                    stream.WriteByte(bytes[index]);
                }
                else
                {
                    byte[] escape = System.Text.Encoding.ASCII.GetBytes("%" + bytes[index].ToString("X2"));
                    stream.Write(escape, 0, escape.Length);
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Hands the mail to the user's mail program as a mailto: URL, which sends it. When no
        /// mail program takes it, the owner is told why and the result is false.
        /// </summary>
        public static bool SendMail(IWin32Window owner, string to, string from, string subject, string body)
        {
            try
            {
                Process.Start("mailto:" + UrlEncode(to) + "?from=" + UrlEncode(from) + "&subject=" + UrlEncode(subject) + "&body=" + UrlEncode(body));
                return true;
            }
            catch (Win32Exception exception)
            {
                MessageBox.Show(owner, exception.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}
