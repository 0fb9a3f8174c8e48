/*
 * Builds a DROP TABLE statement for a table path. It only formats text and runs no query against
 * the database.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.MSSQLCore.Business;

namespace SQLPro.MSSQLCore.QueryLoaders.Table
{
    class MSSQLScriptDropTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        /// <summary>
        /// The path is escaped as a whole by MSSQLEscaper, and the statement ends with a semicolon.
        /// The drop-and-create loader calls this method directly.
        /// </summary>
        internal static string DropQueryForTable(IEnumerable<string> tablePath, SQLProDBC dbc)
        {
            return string.Format("DROP TABLE {0};", MSSQLEscaper.Instance.EscapeTablePath(tablePath));
        }

        internal MSSQLScriptDropTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return MSSQLScriptDropTableQueryLoader.DropQueryForTable(this.tablePath, dbc);
        }
    }
}
