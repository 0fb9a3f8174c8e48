/*
 * Stands in for Chilkat.Global of the Chilkat .NET component (not served on NuGet). Only the
 * licence calls the program makes are here. No licence for the component is held, so UnlockBundle
 * refuses every code and UnlockStatus stays 0 (locked); callers that require the unlock stop there.
 */
namespace Chilkat
{
    public class Global
    {
        /// <summary>
        /// 0 locked, 1 trial, 2 unlocked; this stand-in only ever reports 0.
        /// </summary>
        public int UnlockStatus { get; private set; }

        public bool UnlockBundle(string unlockCode)
        {
            this.UnlockStatus = 0;
            return false;
        }
    }
}
