/*
 * Builds the edit state for one row of a Postgres table and turns edits into an UPDATE statement.
 * LoadTableColumns reads column metadata for TablePath, optionally limited to the requested names.
 * It marks primary keys and auto-incrementing columns and seeds each column's initial and current
 * value from InitialColumnValues. After edits set ColumnCurrentValue and HasBeenModified,
 * GenerateUpdate uses the initial values to locate the row and the current values of modified
 * columns for SET. Each comparison or assignment is formatted by ClauseForValueRowColumn through
 * PostgresEscaper.
 */
using System.Collections.Generic;
using System.Linq;
using Jalsanix.Core.Extensions;
using SQLPro.Core.Business;
using SQLPro.Core.Business.EditResults;
using SQLPro.Resources;
using Npgsql;
using NpgsqlTypes;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresEditRowHelper : HSEditRowHelper
    {
        private PostgresDatabaseConnectionDetails dbc;

        public PostgresEditRowHelper(PostgresDatabaseConnectionDetails dbc) : base(false)
        {
            this.dbc = dbc;
        }

        public override void LoadTableColumns(List<string> columnNamesWeCareAbout, ref string error)
        {
            // With no table path there is nothing to query, so TableColumns becomes an empty list
            // and error is left unchanged.
            if (TablePath == null || TablePath.Count == 0)
            {
                TableColumns = new List<HSEditRowColumn>();
                return;
            }

            List<HSEditRowColumn> tableColumns = new List<HSEditRowColumn>();

            SQLProDatabaseConnectionPool.ExecuteQuery(
                delegate (SQLProDatabaseClient client, ref string errorMessage)
                {
                    var listColumns = client.DatabaseConnectionDetails.QueryLoader.QueryByTitle("Table_ColumnsForEditRow");
                    // The template takes the schema (first path element), the table (last element)
                    // and the fully escaped path. For ["public", "orders"] these are public,
                    // orders and the escaped form of both.
                    listColumns = listColumns.Replace("{TABLE_SCHEMA}", TablePath.First());

                    var escapedTablePath = PostgresEscaper.Instance.EscapeTablePath(TablePath);
                    listColumns = listColumns.Replace("{ESCAPED_TABLE_PATH}", escapedTablePath);
                    listColumns = listColumns.Replace("{TABLE_NAME}", TablePath.Last());

                    var resultSet = client.ExecuteQuery(listColumns, ref errorMessage);

                    while (resultSet.Next(ref errorMessage))
                    {
                        var columnName = resultSet.StringForColumn("column_name");

                        // Only load what we need to
                        if (null != columnNamesWeCareAbout && columnNamesWeCareAbout.Count > 0)
                        {
                            int index = columnNamesWeCareAbout.IndexOfCaseInsensitiveString(columnName);
                            if (-1 == index)
                                continue;
                        }

                        // Only the first row for each exact, case-sensitive column name is kept,
                        // so later rows for the same column add nothing.
                        if (tableColumns.Count(c => c.ColumnName.Equals(columnName)) == 0)
                        {
                            var tableColumn = new HSEditRowColumn()
                            {
                                ColumnName = columnName,
                                ColumnDefaultValue = resultSet.StringForColumn("column_default")
                            };

                            tableColumns.Add(tableColumn);

                            var constraintName = resultSet.StringForColumn("pk_constraint_name");
                            // A column counts as a primary key when its row carries a non-empty
                            // pk_constraint_name.
                            tableColumn.IsPrimaryKey = !string.IsNullOrEmpty(constraintName);

                            // ReSharper disable AssignNullToNotNullAttribute
                            var type = resultSet.StringForColumn("data_type");
                            var isIdentity = false;
                            // A default that calls nextval marks the column as identity. So does a
                            // declared smallserial, serial or bigserial type below, matched by
                            // full name regardless of case.
                            if (tableColumn.ColumnDefaultValue is string && ((string)tableColumn.ColumnDefaultValue).IndexOf("nextval", System.StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                isIdentity = true;
                            }

                            if (type != null)
                            {
                                if (type.Equals("SMALLSERIAL", System.StringComparison.OrdinalIgnoreCase) ||
                                    type.Equals("SERIAL", System.StringComparison.OrdinalIgnoreCase) ||
                                    type.Equals("BIGSERIAL", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    isIdentity = true;
                                }
                            }

                            tableColumn.IsIdentity = isIdentity;
                            tableColumn.ColumnType = type;

                            // ReSharper restore AssignNullToNotNullAttribute
                            if (null != InitialColumnValues && InitialColumnValues.Keys.Contains(columnName))
                            {
                                tableColumn.InitialColumnValue = InitialColumnValues[columnName];
                                tableColumn.ColumnCurrentValue = InitialColumnValues[columnName];
                            }

                            tableColumn.HasBeenModified = false;
                        }
                    }
                }, dbc, ref error, true, false);

            // Assigned after ExecuteQuery returns, so TableColumns holds whatever rows the block
            // collected, possibly none when the query failed.
            TableColumns = tableColumns;
        }

        /// <summary>
        /// Primary-key columns identify the row in WHERE; when no column is a key, every column's
        /// initial value is compared instead. Only modified columns appear in SET. For a key id
        /// with initial value 5 and a column name changed to b, the result is UPDATE &lt;path&gt;
        /// SET name = &lt;b&gt; WHERE id = 5, with names and values escaped. With no modified
        /// column the SET list is empty.
        /// </summary>
        public override string GenerateUpdate()
        {
            List<string> whereClauses = new List<string>();
            List<string> setClauses = new List<string>();

            bool anyColumnIsPrimaryKey = false;
            foreach (var tableColumn in TableColumns)
            {
                if (tableColumn.IsPrimaryKey)
                {
                    anyColumnIsPrimaryKey = true;
                    break;
                }
            }

            foreach (var tableColumn in TableColumns)
            {
                // WHERE uses the value as loaded, not as edited, so the row is still found after
                // its key column is changed.
                object initialValue = tableColumn.InitialColumnValue;
                if (tableColumn.IsPrimaryKey || !anyColumnIsPrimaryKey)
                {
                    string whereClause = ClauseForValueRowColumn(
                        initialValue,
                        tableColumn,
                        true);
                    whereClauses.Add(whereClause);
                }

                if (tableColumn.HasBeenModified)
                {
                    object currentValue = tableColumn.ColumnCurrentValue;
                    string setClause = ClauseForValueRowColumn(
                        currentValue,
                        tableColumn,
                        false);
                    setClauses.Add(setClause);
                }
            }

            return string.Format("UPDATE\r\n\t{0}\r\nSET\r\n\t{1}\r\nWHERE\r\n\t{2};",
                PostgresEscaper.Instance.EscapeTablePath(TablePath)
                , string.Join(",\r\n\t", setClauses)
                , string.Join(" AND ", whereClauses));
        }

        /// <summary>
        /// Builds one column comparison when isWhere is true, or one assignment when it is false,
        /// escaping the column name and the value with PostgresEscaper.
        /// </summary>
        private string ClauseForValueRowColumn(object objectValue, HSEditRowColumn rowColumn, bool isWhere)
        {
            var escapedColumnName = PostgresEscaper.Instance.EscapeTableName(rowColumn.ColumnName);
            string result = null;
            // A null value needs IS NULL in WHERE, because a SQL comparison with = NULL never
            // matches. In SET, = NULL assigns null.
            if (null == objectValue)
            {
                if (isWhere)
                {
                    result = string.Format("{0} IS NULL"
                                                , escapedColumnName);
                }
                else
                {
                    result = string.Format("{0} = NULL"
                                               , escapedColumnName);
                }
            }
            else
            {
                // Only whole-number types are passed as Number. Every other type, including an
                // empty ColumnType, stays Undetermined, and its escaping is left to
                // EscapeColumnValue.
                var escaperObjectType = SQLEscaperObjectType.Undetermined;

                if (!string.IsNullOrEmpty(rowColumn.ColumnType))
                {
                    // Whole-number types by their full name: interval, point and integer[] hold "int" too.
                    if (new[] { "smallint", "integer", "bigint" }.Contains(rowColumn.ColumnType, System.StringComparer.OrdinalIgnoreCase) ||
                           -1 != rowColumn.ColumnType.IndexOf("serial", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, bigint and bigserial map to Number, while interval and
                        // integer[] do not.
                        escaperObjectType = SQLEscaperObjectType.Number;
                    }
                }

                result = string.Format("{0} = {1}",
                                                escapedColumnName
                                                , PostgresEscaper.Instance.EscapeColumnValue(objectValue, escaperObjectType));
            }
            return result;
        }
    }
}
