/*
 * Turns a Bitmap into a premultiplied-alpha GDI bitmap handle, with the top-left pixel's color
 * made transparent. It returns IntPtr.Zero below Windows version 6 or on any error, including a
 * null bitmap. The caller owns the handle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Telratro.ShellIntegration
{
	class ImageHelper
	{
		public static IntPtr GetShellImageFromBitmap(Bitmap bitmap)
		{
			try
			{
				if (Environment.OSVersion.Version.Major >= 6)
				{
					var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
					var copy = bitmap.Clone(rect, PixelFormat.Format32bppPArgb);
					copy.MakeTransparent(copy.GetPixel(0, 0));
					var result = copy.GetHbitmap(copy.GetPixel(0, 0));
					copy.Dispose();
					return result;
				}
			}
			catch
			{
				// Fail silently
			}
			return IntPtr.Zero;
		}
	}
}
