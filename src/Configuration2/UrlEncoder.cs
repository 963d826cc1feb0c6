using System;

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
    }
}
