/*
 * Builds a Postgres CREATE TABLE script for a table path from its loaded column details.
 * CreationQueryForTable is static so that the drop-and-create loader can reuse it. An instance
 * only keeps the path for PerformLoadQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.PostgresCore.Business;

namespace SQLPro.PostgresCore.QueryLoaders.Table
{
    class PostgresScriptCreateTableQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> tablePath;

        internal static string CreationQueryForTable(IEnumerable<string> tablePath, SQLProDBC dbc)
        {
            string errorMessage = string.Empty;
            // A column loading error is thrown as an exception rather than returned, so
            // PerformLoadQuery fails with that message.
            var columns = new PostgresColumnsLoader(dbc).LoadColumns(tablePath, false, ref errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new Exception(errorMessage);
            }

            var columnEntries = new List<string>();
            foreach (var column in columns)
            {
                var columnType = column.DataType;
                var defaultValue = column.DefaultValue;

                // A column filled from its own sequence is written as serial, which creates the sequence again.
                if (!string.IsNullOrEmpty(defaultValue) && defaultValue.StartsWith("nextval(", StringComparison.OrdinalIgnoreCase))
                {
                    // Only these three integer types are swapped. For example, an integer column
                    // with default nextval('t_id_seq'::regclass) becomes "id serial", plus NOT
                    // NULL if it is not nullable. Other types keep their nextval default as
                    // written.
                    if ("integer".Equals(columnType))
                    {
                        columnType = "serial";
                        defaultValue = null;
                    }
                    else if ("bigint".Equals(columnType))
                    {
                        columnType = "bigserial";
                        defaultValue = null;
                    }
                    else if ("smallint".Equals(columnType))
                    {
                        columnType = "smallserial";
                        defaultValue = null;
                    }
                }

                // Column names go through EscapeTableName, the same escaper used for the table
                // path.
                var entry = string.Format("{0} {1}", PostgresEscaper.Instance.EscapeTableName(column.ColumnName), columnType);
                if (!column.IsNullable)
                {
                    entry += " NOT NULL";
                }

                if (!string.IsNullOrEmpty(defaultValue))
                {
                    entry += string.Format(" DEFAULT {0}", defaultValue);
                }

                columnEntries.Add(entry);
            }

            // The key columns in the key's own order.
            if (columns.Any(c => c.IsPK))
            {
                // The key columns come from a separate query; the IsPK flags only decide whether
                // the clause is written at all.
                var primaryKeyColumns = new PostgresResultSetQueryDetailsHelper().LoadPrimaryKeys(tablePath.ToList(), dbc);
                columnEntries.Add(string.Format("PRIMARY KEY ({0})",
                    string.Join(", ", primaryKeyColumns.Select(c => PostgresEscaper.Instance.EscapeTableName(c)))));
            }

            // For example, two columns give "CREATE TABLE <path> (\r\n\tid serial NOT
            // NULL,\r\n\tname text\r\n);", with any key clause as the last item.
            return string.Format("CREATE TABLE {0} (\r\n\t{1}\r\n);",
                PostgresEscaper.Instance.EscapeTablePath(tablePath),
                string.Join(",\r\n\t", columnEntries));
        }

        internal PostgresScriptCreateTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return PostgresScriptCreateTableQueryLoader.CreationQueryForTable(this.tablePath, dbc);
        }
    }
}
