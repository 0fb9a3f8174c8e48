/*
 * Generates a CREATE TABLE statement by running the "ColumnsForTable" query for the escaped table
 * path on a pooled connection and turning each returned row into a column entry. Columns flagged
 * as primary key are collected while the rows are read and appended as one PRIMARY KEY clause
 * after the columns. The static builder is shared with the drop-and-create loader, and the loader
 * object only stores the path.
 */
using System;
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.SnowflakeCore.Business;

namespace SQLPro.SnowflakeCore.QueryLoaders.Table
{
    class SnowflakeScriptCreateTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        /// <summary>
        /// Builds CREATE TABLE from the table's columns (name, type, nullability, default) and
        /// its primary key columns. Also called by the drop-and-create loader.
        /// </summary>
        internal static string CreationQueryForTable(IEnumerable<string> tablePath, SQLProDBC dbc)
        {
            string error = string.Empty;

            List<string> columnEntries = new List<string>();
            List<string> primaryKeyColumns = new List<string>();

            SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
            {
                // Both lists are cleared at the start of the callback, so a second run of it
                // cannot leave duplicate entries.
                columnEntries.Clear();
                primaryKeyColumns.Clear();

                string query = dbc.QueryLoader.QueryByTitle("ColumnsForTable");
                // The stored query text carries a {ESCAPED_TABLE_PATH} placeholder, which is
                // replaced with the escaped path.
                query = query.Replace("{ESCAPED_TABLE_PATH}", SnowflakeEscaper.Instance.EscapeTablePath(tablePath));

                DatabaseResultSet resultSet = client.ExecuteQuery(query, ref errorMessage);
                while (resultSet.Next(ref errorMessage))
                {
                    // The name is escaped once and used in both places, so the column entry and
                    // the PRIMARY KEY list spell it the same way.
                    string columnName = SnowflakeEscaper.Instance.EscapeTableName(resultSet.StringForColumn("name"));

                    string entry = string.Format("{0} {1}", columnName, resultSet.StringForColumn("type"));

                    // Only an explicit false in "null?" adds NOT NULL; for example, type NUMBER
                    // with null? false gives the escaped name followed by "NUMBER NOT NULL".
                    if (false == resultSet.BoolForColumn("null?"))
                    {
                        entry += " NOT NULL";
                    }

                    object defaultValue = resultSet.ObjectForColumn("default");
                    // Both null and DBNull mean no default. Any other value is written through its
                    // string form as it stands, with no quoting added.
                    if (null != defaultValue && !(defaultValue is DBNull))
                    {
                        entry += string.Format(" DEFAULT {0}", defaultValue);
                    }

                    if (resultSet.BoolForColumn("primary key"))
                    {
                        primaryKeyColumns.Add(columnName);
                    }

                    columnEntries.Add(entry);
                }
            },
                dbc,
                // No need to set an error if it fails; caller must handle
                ref error, true);

            // With no key columns, no clause is added. If the query fails or returns no rows, the
            // statement comes out with an empty column list.
            if (0 != primaryKeyColumns.Count)
            {
                columnEntries.Add(string.Format("PRIMARY KEY ({0})", string.Join(", ", primaryKeyColumns)));
            }

            return string.Format("CREATE TABLE {0} (\r\n\t{1}\r\n);",
                SnowflakeEscaper.Instance.EscapeTablePath(tablePath),
                string.Join(",\r\n\t", columnEntries));
        }

        internal SnowflakeScriptCreateTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return SnowflakeScriptCreateTableQueryLoader.CreationQueryForTable(this.tablePath, dbc);
        }
    }
}
