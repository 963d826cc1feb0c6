using System.Drawing;
using System.Windows.Forms;

namespace Configuration2
{
	/// <summary>
	/// Holds no state and cannot be created; its private constructor blocks instances.
	/// </summary>
	internal sealed class StaticHelper
	{
		private static ImageList imageList;

		private StaticHelper()
		{
		}

		/// <summary>
		/// The icons of the tree, lists and dialogs, cut from one embedded strip of 16-pixel
		/// squares and shared by every control that shows them.
		/// </summary>
		public static ImageList GetImageList()
		{
			if (imageList == null)
			{
				imageList = new ImageList();
				imageList.ColorDepth = ColorDepth.Depth32Bit;
				imageList.ImageSize = new Size(16, 16);
				imageList.Images.AddStrip(new Bitmap(typeof(StaticHelper).Assembly.GetManifestResourceStream("Configuration2.Images.png")));
			}
			return imageList;
		}
	}
}
