/*
 * Builds the column list and the UPDATE statement used to edit a single row of a SQL Server table.
 * LoadTableColumns must run first: it fills TableColumns from the ColumnsForTable query, marks
 * primary key and identity columns, and seeds each column's initial and current value from
 * InitialColumnValues. After the caller changes values and flags columns as modified,
 * GenerateUpdate turns modified columns into SET clauses. It turns key columns, or every column
 * when the table has no key, into WHERE clauses that match the row's initial values, and
 * ClauseForValueRowColumn formats each clause.
 */
using Jalsanix.Core.Extensions;
using SQLPro.Core.Business;
using SQLPro.Core.Business.EditResults;
using System.Collections.Generic;
using System.Linq;

namespace SQLPro.MSSQLCore.Business
{
    internal class MSSQLEditRowHelper : HSEditRowHelper
    {
        /// <summary>
        /// Supplies the query loader and the connection used for the column lookup.
        /// </summary>
        private MSSQLDatabaseConnectionDetails dbc;

        public MSSQLEditRowHelper(MSSQLDatabaseConnectionDetails dbc) : base(false)
        {
            this.dbc = dbc;
        }

        public override void LoadTableColumns(List<string> columnNamesWeCareAbout, ref string error)
        {
            // An absent or empty path gives an empty column list rather than null, so
            // GenerateUpdate can still iterate it.
            if (TablePath == null || TablePath.Count == 0)
            {
                TableColumns = new List<HSEditRowColumn>();
                return;
            }

            List<HSEditRowColumn> tableColumns = new List<HSEditRowColumn>();

            // Now actually load the table columns
            SQLProDatabaseConnectionPool.ExecuteQuery(delegate (SQLProDatabaseClient client, ref string errorMessage)
            {
                // The path is read from the end. ["Shop","dbo","Carts"] gives table Carts and
                // schema dbo, and ["dbo","Carts"] gives schema dbo. A one-part path leaves
                // schemaName null, which makes the later Replace remove the {SCHEMA_NAME}
                // placeholder.
                string tableName = TablePath.Last();
                string schemaName = null;
                if (TablePath.Count == 3)
                {
                    schemaName = TablePath[1];
                }
                else if (TablePath.Count == 2)
                {
                    schemaName = TablePath.First();
                }

                string query = dbc.QueryLoader.QueryByTitle("ColumnsForTable");
                // Single quotes are doubled so that a name such as O'Brien stays inside the
                // query's string literal.
                query = query.Replace("{TABLE_NAME}", tableName.Replace("'", "''"));
                query = query.Replace("{SCHEMA_NAME}", schemaName?.Replace("'", "''"));

                DatabaseResultSet resultSet = client.ExecuteQuery(query, ref errorMessage);
                while (resultSet.Next(ref errorMessage))
                {
                    // Result columns are read by position: 0 is the name, 6 the primary key flag,
                    // 7 the default value and 8 the identity flag.
                    var columnName = resultSet.StringForColumnIndex(0);

                    // If we are asked to only show specific columns, and this isnt one
                    // of them, ignore it.
                    if (null != columnNamesWeCareAbout && 0 != columnNamesWeCareAbout.Count)
                    {
                        // This filter compares names ignoring case, while the duplicate check
                        // below compares them exactly.
                        var index = columnNamesWeCareAbout.IndexOfCaseInsensitiveString(columnName);
                        if (-1 == index)
                            continue;
                    }

                    // Ensure there is no duplicate... odd.
                    if (0 == tableColumns.Count(c => c.ColumnName.Equals(columnName)))
                    {
                        HSEditRowColumn rowColumn = new HSEditRowColumn();
                        tableColumns.Add(rowColumn);

                        rowColumn.ColumnName = columnName;
                        rowColumn.ColumnDefaultValue = resultSet.StringForColumnIndex(7);
                        rowColumn.IsPrimaryKey = resultSet.BoolForColumnIndex(6);
                        rowColumn.IsIdentity = resultSet.BoolForColumnIndex(8);

                        if (null != InitialColumnValues && InitialColumnValues.Keys.Contains(columnName))
                        {
                            rowColumn.InitialColumnValue = InitialColumnValues[columnName];
                            rowColumn.ColumnCurrentValue = InitialColumnValues[columnName];
                        }

                        // Seeding the current value from the initial value must not count as an
                        // edit; only columns flagged as modified afterwards appear in SET.
                        rowColumn.HasBeenModified = false;
                    }
                }
            }, dbc, ref error, true, false);

            // Assigned after ExecuteQuery returns, from the list that the delegate filled.
            TableColumns = tableColumns;
        }

        public override string GenerateUpdate()
        {
            List<string> setComponents = new List<string>();
            List<string> whereComponents = new List<string>();

            // Chooses how the row is found: with at least one key column, only keys go into WHERE;
            // otherwise every column's initial value does.
            bool hasAnyPrimaryKeys = false;
            foreach (var tableColumn in TableColumns)
            {
                if (tableColumn.IsPrimaryKey)
                {
                    hasAnyPrimaryKeys = true;
                    break;
                }
            }

            foreach (HSEditRowColumn rowColumn in TableColumns)
            {
                object initialValue = rowColumn.InitialColumnValue;

                // If there are no primary keys for this table, then we want to make sure
                // we use all of these values. Otherwise, if every column is modified, we end up
                // using NO where clauses but only setclauses. Which ends up updating EVERY row.
                if (rowColumn.IsPrimaryKey || hasAnyPrimaryKeys == false)
                {
                    string whereClause = ClauseForValueRowColumn(
                        // We use the initial value here
                        // because we are trying to find the initial
                        // row among our whereComponents.
                        objectValue: initialValue,
                        rowColumn: rowColumn,
                        isWhere: true);
                    whereComponents.Add(whereClause);
                }

                if (rowColumn.HasBeenModified)
                {
                    object currentValue = rowColumn.ColumnCurrentValue;

                    string setComponent = ClauseForValueRowColumn(
                        objectValue: currentValue,
                        rowColumn: rowColumn,
                        isWhere: false);
                    setComponents.Add(setComponent);
                }
            }

            // Return the actual query.
            return string.Format("UPDATE\r\n\tTOP(1)\r\n\t{0}\r\nSET\r\n\t{1}\r\nWHERE\r\n\t{2};",
                MSSQLEscaper.Instance.EscapeTablePath(TablePath),
                string.Join(",\r\n\t", setComponents),
                string.Join(" AND ", whereComponents));
        }

        /// <summary>
        /// Returns "name IS NULL" for a null WHERE value, because "= NULL" never matches in SQL. A
        /// null SET value gives "name = NULL", and any other value gives "name = value" with the
        /// value escaped by MSSQLEscaper.
        /// </summary>
        private string ClauseForValueRowColumn(object objectValue, HSEditRowColumn rowColumn, bool isWhere)
        {
            string escapedColumnName = MSSQLEscaper.Instance.EscapeTableName(rowColumn.ColumnName);
            string valueComponent = null;

            if (null == objectValue)
            {
                if (isWhere) { valueComponent = string.Format("{0} IS NULL", escapedColumnName); }
                else { valueComponent = string.Format("{0} = NULL", escapedColumnName); }
            }
            else
            {
                SQLEscaperObjectType objectType = SQLEscaperObjectType.String;

                // We need to check this type now since users can edit the field to be what ever
                // they want it.
                if (!string.IsNullOrEmpty(rowColumn.ColumnType))
                {
                    // Any type name containing "int" or "serial", such as bigint, is passed as
                    // Number, which ActualEscapeColumnValue writes without quotes for string
                    // values. Every other type, or an empty type, keeps String.
                    if (-1 != rowColumn.ColumnType.IndexOf("int", System.StringComparison.OrdinalIgnoreCase) ||
                        -1 != rowColumn.ColumnType.IndexOf("serial", System.StringComparison.OrdinalIgnoreCase))
                    {
                        objectType = SQLEscaperObjectType.Number;
                    }
                }

                valueComponent = string.Format("{0} = {1}",
                    escapedColumnName,
                    MSSQLEscaper.Instance.EscapeColumnValue(objectValue, objectType));
            }

            return valueComponent;
        }
    }
}
