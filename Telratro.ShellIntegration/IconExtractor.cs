/*
 * Copies one icon from a file into a managed Bitmap, large or small, with Shell32.dll as the
 * default file. Both native icon handles are destroyed afterwards, and any failure returns null.
 */
using System;
using System.Drawing;

namespace Telratro.ShellIntegration
{
	public class IconExtractor
	{
		public static Image Extract(int number, bool largeIcon)
		{
			return Extract("Shell32.dll", number, largeIcon);
		}

		public static Image Extract(string file, int number, bool largeIcon)
		{
			NativeMethods.ExtractIconEx(file, number, out IntPtr hiconLarge, out IntPtr hiconSmall, 1);
			try
			{
				return Icon.FromHandle(largeIcon ? hiconLarge : hiconSmall).ToBitmap();
			}
			catch
			{
				return null;
			}
			finally
			{
				if (hiconLarge != IntPtr.Zero) { NativeMethods.DestroyIcon(hiconLarge); }
				if (hiconSmall != IntPtr.Zero) { NativeMethods.DestroyIcon(hiconSmall); }
			}
		}
	}
}
