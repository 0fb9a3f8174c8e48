/*
 * Removes the minimize and maximize buttons from a WPF window by clearing those two style bits on
 * its native Win32 window. The native handle must already exist, for example from
 * SourceInitialized onward, since WindowInteropHelper gives a zero handle before that.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Jalsanix.Core.Extensions
{
    public static class WindowExtensions
    {
        private const int GWL_STYLE = (-16);
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        public static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);
            // Every other style bit is written back unchanged.
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
        }
    }
}
