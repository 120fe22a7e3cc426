using System;
using System.Windows;
using System.Windows.Interop;

namespace Telratro.UITools.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// The Win32 handle of the window; zero until the window has been shown.
        /// </summary>
        public static IntPtr GetHwnd(this Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }
    }
}
