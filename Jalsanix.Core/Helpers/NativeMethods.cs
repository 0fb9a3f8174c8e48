/*
 * Win32 calls for the monitor that holds a window and that monitor's work area.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalsanix.Core.Helpers
{
    /// <summary>
    /// A class, so it is passed by reference and GetMonitorInfo can fill it in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MONITORINFO
    {
        /// <summary>
        /// cbSize must hold the structure's size before GetMonitorInfo is called, and this
        /// initializer sets it.
        /// </summary>
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        /// <summary>
        /// rcMonitor is the whole monitor; rcWork is the part left after taskbars and docked bars.
        /// </summary>
        public RECT rcMonitor = new RECT();
        public RECT rcWork = new RECT();
        public int dwFlags = 0;
    }

    public static class NativeMethods
    {
        /// <summary>
        /// flags picks what comes back when the window is on no monitor, such as null or the
        /// nearest monitor.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
