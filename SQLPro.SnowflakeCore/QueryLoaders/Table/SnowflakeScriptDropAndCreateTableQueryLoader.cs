/*
 * Produces a script that drops a table and recreates it: the DROP TABLE text, a line break, then a
 * CREATE TABLE built from the table's current columns.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.SnowflakeCore.QueryLoaders.Table
{
    class SnowflakeScriptDropAndCreateTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        internal SnowflakeScriptDropAndCreateTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            string dropQuery = SnowflakeScriptDropTableQueryLoader.DropQueryForTable(this.tablePath, dbc);
            string createQuery = SnowflakeScriptCreateTableQueryLoader.CreationQueryForTable(this.tablePath, dbc);

            return string.Format("{0}\r\n{1}", dropQuery, createQuery);
        }
    }
}
