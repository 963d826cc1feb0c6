/*
 * Loads an embedded image strip once, in the static constructor, and cuts it into square icons as
 * tall as the strip. A different resource is chosen when the screen is 120 DPI on both axes. Each
 * accessor returns one icon by a fixed index, so the strip must hold at least 38 squares for
 * GetIcon37 to succeed.
 */
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Resources2;

namespace Configuration2
{
	internal sealed class ImageStrip
	{
		private static readonly Image[] images;

		private ImageStrip()
		{
		}

		static ImageStrip()
		{
			images = null;
			string resourceName = StringTable.GetString(23753);
			using (Graphics graphics = new Control().CreateGraphics())
			{
				// Only exactly 120 DPI on both axes selects the second resource, and any other
				// setting keeps the first.
				if (graphics.DpiX == 120f && graphics.DpiY == 120f)
				{
					resourceName = StringTable.GetString(23790);
				}
			}
			using (Stream stream = typeof(ImageStrip).Assembly.GetManifestResourceStream(resourceName))
			{
				Bitmap strip = new Bitmap(stream);
				int size = strip.Height;
				// Squares are as wide as the strip is tall: a 16-pixel-high, 256-pixel-wide strip
				// gives 16 icons, and leftover columns narrower than one square are dropped.
				int count = strip.Width / size;
				images = new Bitmap[checked((uint)count)];
				Rectangle bounds = new Rectangle(0, 0, size, size);
				for (int index = 0; index < count; index++)
				{
					Bitmap image = strip.Clone(bounds, strip.PixelFormat);
					// Advancing by the height moves each crop one square to the right.
					bounds.X += strip.Height;
					images[index] = image;
				}
			}
		}

		[SpecialName]
		public static Image GetIcon1()
		{
			// Returns the stored bitmap itself rather than a copy, so every caller shares one
			// instance.
			return images[1];
		}

		[SpecialName]
		public static Image GetIcon2()
		{
			return images[2];
		}

		[SpecialName]
		public static Image GetIcon4()
		{
			return images[4];
		}

		[SpecialName]
		public static Image GetIcon6()
		{
			return images[6];
		}

		public static Image Properties
		{
			get
			{
				return images[7];
			}
		}

		[SpecialName]
		public static Image GetIcon10()
		{
			return images[10];
		}

		[SpecialName]
		public static Image GetIcon11()
		{
			return images[11];
		}

		[SpecialName]
		public static Image GetIcon12()
		{
			return images[12];
		}

		[SpecialName]
		public static Image GetIcon37()
		{
			return images[37];
		}

		public static Image GetBackIcon()
		{
			return images[0];
		}

		public static Image GetForwardIcon()
		{
			return images[3];
		}

		public static Image GetBrowseIcon()
		{
			return images[5];
		}

		public static Image GetRefreshIcon()
		{
			return images[8];
		}

		public static Image GetCodeIcon()
		{
			return images[9];
		}

		public static Image GetWebIcon()
		{
			return images[13];
		}

		public static Image bak()
		{
			return images[14];
		}

		public static Image bam()
		{
			return images[15];
		}
	}
}
