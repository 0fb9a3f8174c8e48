/*
 * Produces a script that drops a table and then recreates it, by joining the output of the drop
 * and create table builders with a line break.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.MSSQLCore.Business;

namespace SQLPro.MSSQLCore.QueryLoaders.Table
{
    class MSSQLScriptDropAndCreateTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        internal MSSQLScriptDropAndCreateTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            string dropQuery = MSSQLScriptDropTableQueryLoader.DropQueryForTable(this.tablePath, dbc);
            string createQuery = MSSQLScriptCreateTableQueryLoader.CreationQueryForTable(this.tablePath, dbc);

            // The drop comes first, so running the whole script replaces the existing table with a
            // new empty one built from its current definition.
            return string.Format("{0}\r\n{1}", dropQuery, createQuery);
        }
    }
}
