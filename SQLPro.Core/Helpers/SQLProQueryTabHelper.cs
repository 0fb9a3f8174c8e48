/*
 * Passes a request to open a query tab, with optional tab name and file path, to any handlers of
 * the static event; with no subscribers the call does nothing.
 */
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.Core.Helpers
{
	public static class SQLProQueryTabHelper
	{
		public static event RequestNewQueryTabHandler OnReqeustNewQueryTab;

		public static void RequestNewQueryTab(HSQueryLoader queryLoader, SQLProDBC dbc, bool runQuery
			, string tabName = null
			, string filePath = null)
		{
			OnReqeustNewQueryTab?.Invoke(queryLoader, dbc, runQuery, tabName, filePath);
		}
	}
}
