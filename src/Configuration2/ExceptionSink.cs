using System.ComponentModel;
using System.Windows.Forms;

namespace Configuration2
{
    /// <summary>
    /// Renders shortcut keys for menus and tool tips.
    /// </summary>
    internal sealed class ExceptionSink
    {
        public static string GetKeysText(Keys keys)
        {
            return TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(keys);
        }
    }
}
