/*
 * A callback type that takes query text and a flag for whether to open it in a new tab.
 */
namespace SQLPro.Core.History
{
    public delegate void RestoreQueryDelegate(string query, bool newTab);
}
