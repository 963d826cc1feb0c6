using System;
using System.Text;

namespace Configuration2
{
    /// <summary>
    /// Keeps a text in the settings in an encoded form that reads back unchanged.
    /// </summary>
    internal sealed class ObjectSlot
    {
        public static string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Text that isn't encoded, an empty setting for example, is taken as it is.
        /// </summary>
        public static string Decode(string value)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return value;
            }
        }
    }
}
