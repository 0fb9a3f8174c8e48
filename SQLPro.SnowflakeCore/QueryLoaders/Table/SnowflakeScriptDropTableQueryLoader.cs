/*
 * Produces a single DROP TABLE statement built from the escaped table path alone, with no database
 * query. The static method also serves the drop-and-create loader.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.SnowflakeCore.Business;

namespace SQLPro.SnowflakeCore.QueryLoaders.Table
{
    class SnowflakeScriptDropTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        internal static string DropQueryForTable(IEnumerable<string> tablePath, SQLProDBC dbc)
        {
            // The escaper decides how the path parts are quoted and joined.
            return string.Format("DROP TABLE {0};", SnowflakeEscaper.Instance.EscapeTablePath(tablePath));
        }

        internal SnowflakeScriptDropTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return SnowflakeScriptDropTableQueryLoader.DropQueryForTable(this.tablePath, dbc);
        }
    }
}
