/*
 * Declares a COM interface, bound by its GUID, for handing a window handle to an object.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalsanix.UWP
{
    [ComImport]
    [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }
}
