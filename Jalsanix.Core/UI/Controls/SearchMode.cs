/*
 * Two search modes, Instant and Delayed, with no behaviour defined here.
 */
namespace Jalsanix.Core.UI.Controls
{
    public enum SearchMode
    {
        Instant,
        Delayed
    }
}
