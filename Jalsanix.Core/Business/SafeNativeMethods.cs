/*
 * Exposes the Windows StrCmpLogicalW, which compares strings with digit runs read as numbers, so
 * "file2" sorts before "file10".
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Jalsanix.Core.Business
{
    [SuppressUnmanagedCodeSecurity()]
    public static class SafeNativeMethods
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(String psz1, String psz2);
    }
}
