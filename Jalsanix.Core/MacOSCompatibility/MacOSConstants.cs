/*
 * Holds a single integer constant, -1, under a not-found name.
 */
namespace Jalsanix.Core.MacOSCompatibility
{
    public sealed class MacOSConstants
    {
        public const int NSNotFound = -1;
    }
}
