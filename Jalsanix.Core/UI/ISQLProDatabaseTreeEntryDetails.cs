/*
 * Contract for tree entries that expose a read-only Details string.
 */
namespace Jalsanix.Core.UI
{
    public interface ISQLProDatabaseTreeEntryDetails
    {
        string Details { get; }
    }
}
