/*
 * A callback type that requests a new query tab from a query loader on a connection, with a flag
 * for running the query. The tab name and file path default to null when omitted.
 */
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
namespace SQLPro.Core.Helpers
{
    public delegate void RequestNewQueryTabHandler(HSQueryLoader queryLoader,
                                                    SQLProDBC dbc,
                                                    bool runQuery,
                                                    string tabName = null,
                                                    string filePath = null);
}
