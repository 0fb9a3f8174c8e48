/*
 * Unlocks the Chilkat library once per process, using a static flag checked under a lock. The flag
 * is set before the unlock call, so a failed unlock throws only on the first call.
 */
using System;

namespace SQLPro.Core.Chilkat
{
    public class HSChilkatLicenseHelper
    {
        static object lockObject = new object();
        static bool unlocked = false;

        public static void Unlock()
        {
            lock (lockObject)
            {
                if(HSChilkatLicenseHelper.unlocked)
                {
                    return;
                }

                HSChilkatLicenseHelper.unlocked = true;

                var glob = new global::Chilkat.Global();
                bool success = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
                if (success != true)
                    throw new Exception("Failed to unlock");

                int status = glob.UnlockStatus;
            }
        }
    }
}
