/*
 * Whether this copy runs as a Store (MSIX) package: only a packaged process has a package
 * identity, and asking for it anywhere else throws.
 */
using System;

namespace Jalsanix.Core
{
    public static class HSAppStoreHelper
    {
        private static readonly Lazy<bool> isAppStore = new Lazy<bool>(() =>
        {
            try
            {
                return Windows.ApplicationModel.Package.Current?.Id != null;
            }
            catch (Exception)
            {
                return false;
            }
        });

        public static bool IsAppStore
        {
            get { return isAppStore.Value; }
        }
    }
}
