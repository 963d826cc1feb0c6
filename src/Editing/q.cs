/*
 * Declares two event handler delegates taking a sender plus MessageEventArgs or
 * NavigatingEventArgs.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Caches;

namespace Editing
{
	internal delegate void StatusChangedHandler(object sender, MessageEventArgs e);

	internal delegate void NavigatingHandler(object sender, NavigatingEventArgs e);
}
