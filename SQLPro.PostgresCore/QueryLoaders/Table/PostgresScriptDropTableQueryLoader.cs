/*
 * Scripts DROP TABLE for the escaped table path, ending in a semicolon, built from the path alone
 * with no query run. DropQueryForTable is static so that the drop-and-create loader can place it
 * before the create script.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.PostgresCore.Business;

namespace SQLPro.PostgresCore.QueryLoaders.Table
{
    class PostgresScriptDropTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        internal static string DropQueryForTable(IEnumerable<string> tablePath, SQLProDBC dbc)
        {
            return string.Format("DROP TABLE {0};", PostgresEscaper.Instance.EscapeTablePath(tablePath));
        }

        internal PostgresScriptDropTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return PostgresScriptDropTableQueryLoader.DropQueryForTable(this.tablePath, dbc);
        }
    }
}
