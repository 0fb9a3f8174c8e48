/*
 * Scripts a drop followed by a create of the same table, joined by a line break. It reuses the
 * static builders of the drop and create loaders, so an error while loading columns throws from
 * the create step.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.PostgresCore.QueryLoaders.Table
{
    class PostgresScriptDropAndCreateTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        internal PostgresScriptDropAndCreateTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            string dropQuery = PostgresScriptDropTableQueryLoader.DropQueryForTable(this.tablePath, dbc);
            string createQuery = PostgresScriptCreateTableQueryLoader.CreationQueryForTable(this.tablePath, dbc);

            return string.Format("{0}\r\n{1}", dropQuery, createQuery);
        }
    }
}
