/*
 * Removes the icon from a window's title bar (and its system menu), as dialogs show no icon. Needs
 * the native handle, so call it from OnSourceInitialized onward.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Jalsanix.Core.Helpers
{
    public static class IconHelper
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;
        private const uint WM_SETICON = 0x0080;

        public static void RemoveIcon(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;

            int extendedStyle = NativeMethods.GetWindowLong(hwnd, GWL_EXSTYLE);
            NativeMethods.SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_DLGMODALFRAME);

            // Clear both the small and the big icon.
            NativeMethods.SendMessage(hwnd, WM_SETICON, new IntPtr(0), IntPtr.Zero);
            NativeMethods.SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);

            NativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
