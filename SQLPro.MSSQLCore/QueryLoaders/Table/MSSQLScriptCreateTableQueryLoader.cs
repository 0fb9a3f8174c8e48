/*
 * Builds a CREATE TABLE script for a schema and table path from two metadata queries run through
 * the connection pool. The first query reads each column's type, nullability, identity, default
 * and computed definition and turns each one into a column line. If any column is part of the
 * primary key, a second query reads the key columns and constraint name, and an ALTER TABLE ...
 * ADD CONSTRAINT statement is appended. Both queries are looked up by title from dbc.QueryLoader,
 * and errors are left in errorMessage for the caller.
 */
using System.Collections.Generic;
using System.Linq;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.MSSQLCore.Business;
using SQLPro.MSSQLCore.DatabaseTree.Tables;

namespace SQLPro.MSSQLCore.QueryLoaders.Table
{
    class MSSQLScriptCreateTableQueryLoader : HSQueryLoader
    {
        /// <summary>
        /// Schema and table names: the first element is used as the schema and the last as the
        /// table.
        /// </summary>
        private IEnumerable<string> tablePath;

        /// <summary>
        /// Also called by the drop-and-create loader. If the column query fails, the script still
        /// comes back as CREATE TABLE with an empty column list.
        /// </summary>
        internal static string CreationQueryForTable(IEnumerable<string> tablePath, SQLProDBC dbc)
        {
            string errorMessage = string.Empty;

            List<string> columnEntries = new List<string>();

            bool hasPrimaryKey = false;
            
            SQLPro.Core.Business.SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string queryError) =>
            {
                // Cleared at the start so that a repeated run of the callback does not add columns
                // twice.
                columnEntries.Clear();

                // Get a list of columns
                string query = dbc.QueryLoader.QueryByTitle("ColumnsForTable");
                // With a one-element path, First() and Last() return the same name, which is then
                // used for both placeholders.
                query = query.Replace("{SCHEMA_NAME}", tablePath.First());
                query = query.Replace("{TABLE_NAME}", tablePath.Last());

                DatabaseResultSet resultSet = client.ExecuteQuery(query, ref queryError);

                // Expected row layout: 0 name, 1 type, 2 max length, 3 precision, 4 scale, 5
                // nullable, 6 primary key, 7 default, 8 identity flag, 9 seed, 10 increment, 11
                // computed definition.
                while (resultSet.Next(ref queryError))
                {
                    string columnName = resultSet.StringForColumnIndex(0);
                    object columnMaximumLength = resultSet.ObjectForColumnIndex(2);
                    object numericPrecision = resultSet.ObjectForColumnIndex(3);
                    object numericScale = resultSet.ObjectForColumnIndex(4);
                    bool allowsNull = resultSet.BoolForColumnIndex(5);
                    bool isPrimaryKey = resultSet.BoolForColumnIndex(6);
                    string computedDefinition = resultSet.StringForColumnIndex(11);

                    if(true == isPrimaryKey)
                    {
                        hasPrimaryKey = true;
                    }

                    string entry = null;
                    // A computed column is written as "name AS definition", with no type,
                    // nullability, identity or default.
                    if (!string.IsNullOrEmpty(computedDefinition))
                    {
                        entry = string.Format("{0} AS {1}", MSSQLEscaper.Instance.EscapeTableName(columnName),
                            computedDefinition);
                    }
                    else
                    {
                        // DBNull is turned into null before DisplayForColumnType receives the
                        // length; precision and scale are passed through as read.
                        if (columnMaximumLength is System.DBNull)
                        {
                            columnMaximumLength = null;
                        }

                        string columnType = MSSQLClient.DisplayForColumnType(resultSet.StringForColumnIndex(1),
                            columnMaximumLength, numericPrecision, numericScale);

                        // For example, an int column that does not allow null and has seed 1 and
                        // increment 1 becomes the escaped name followed by "int NOT NULL
                        // IDENTITY(1,1)".
                        entry = string.Format("{0} {1} {2}", MSSQLEscaper.Instance.EscapeTableName(columnName),
                            columnType,
                            (allowsNull ? "NULL" : "NOT NULL"));

                        // Check for idenity
                        if(true == resultSet.BoolForColumnIndex(8))
                        {
                            int seed = (int)resultSet.NumberForColumnIndex(9);
                            int increment = (int)resultSet.NumberForColumnIndex(10);

                            entry += string.Format(" IDENTITY({0},{1})", seed.ToString(), increment.ToString());
                        }

                        string defaultValue = resultSet.StringForColumnIndex(7);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            // A default already in parentheses, such as "((0))", is used as it is,
                            // while "0" becomes "DEFAULT (0)".
                            if (defaultValue.StartsWith("("))
                            {
                                entry += string.Format(" DEFAULT {0}", defaultValue);
                            }
                            else
                            {
                                entry += string.Format(" DEFAULT ({0})", defaultValue);
                            }
                        }
                    }

                    columnEntries.Add(entry);
                }
            },
                dbc,
                // No need to set an error if it fails; caller must handle
                ref errorMessage, true);

            // Columns are joined with a comma, a line break and a tab, so each column sits on its
            // own indented line inside the parentheses.
            string createTableQuery = string.Format("CREATE TABLE {0} (\r\n\t{1}\r\n);",
                MSSQLEscaper.Instance.EscapeTablePath(tablePath),
                string.Join(",\r\n\t", columnEntries));

            // If we have a primary key; we need to add it seperately; as it can have a name
            if (true == hasPrimaryKey)
            {
                string primaryKeyQuery = null;

                List<string> primaryKeyColumns = new List<string>();

                string pkConstraintName = null;

                SQLPro.Core.Business.SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string queryError) =>
                {
                    primaryKeyColumns.Clear();
                    columnEntries.Clear();

                    // Get the primary key columns and the constraint name
                    string query = dbc.QueryLoader.QueryByTitle("ListPrimaryKeysAndName_ForTable");
                    query = query.Replace("{SCHEMA_NAME}", tablePath.First());
                    query = query.Replace("{TABLE_NAME}", tablePath.Last());

                    DatabaseResultSet resultSet = client.ExecuteQuery(query, ref queryError);

                    while (resultSet.Next(ref errorMessage))
                    {
                        string columnName = resultSet.StringForColumnIndex(0);
                        // Each row overwrites the constraint name, so the value from the last row
                        // is the one used.
                        pkConstraintName = resultSet.StringForColumnIndex(1);

                        primaryKeyColumns.Add(MSSQLEscaper.Instance.EscapeTableName(columnName));
                    }
                },
                    dbc,
                    // No need to set an error if it fails; caller must handle
                    ref errorMessage, true);

                // The ALTER statement is added only when no error was recorded and both a
                // constraint name and at least one key column were read.
                if (string.IsNullOrEmpty(errorMessage) && pkConstraintName.Length != 0 && primaryKeyColumns.Count != 0)
                {
                    primaryKeyQuery = string.Format("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY ({2});",
                        MSSQLEscaper.Instance.EscapeTablePath(tablePath), pkConstraintName,
                        string.Join(", ", primaryKeyColumns));

                    // Two line breaks separate the ALTER TABLE statement from the CREATE TABLE
                    // statement.
                    createTableQuery += string.Format("\r\n\r\n{0}", primaryKeyQuery);
                }
            }

            return createTableQuery;
        }

        internal MSSQLScriptCreateTableQueryLoader(IEnumerable<string> tablePath)
        {
            this.tablePath = tablePath;
        }

        /// <summary>
        /// All work is delegated to the static builder, using the path given to the constructor.
        /// </summary>
        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return MSSQLScriptCreateTableQueryLoader.CreationQueryForTable(this.tablePath, dbc);
        }
    }
}
