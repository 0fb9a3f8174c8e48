/*
 * Works out which table a result grid's query reads, then loads that table's primary and foreign
 * keys. TablePathFromQuery pulls a dotted table name out of simple single-table queries.
 * LoadPrimaryKeys runs List_PrimaryKeysForTable against the table's database, and LoadForeignKeys
 * reshapes MSSQLAlterForeignKeysLogic's keys into SQLProResultsForeignKeyModel entries.
 */
using SQLPro.Core.Business;
using SQLPro.MSSQLCore.AlterTable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLResultSetQueryDetailsHelper : ISQLProResultSetQueryDetailsHelper
    {
        #region Variables
        /// <summary>
        /// Group 1 captures the text after FROM up to the first space, comma or semicolon, plus any
        /// further comma-separated names.
        /// </summary>
        private static Regex tableNameRegex = new Regex(@"FROM\s+(([^\s,;]+)(?:[;\s]*,\s*([^ ,]+))*)[;\s]*", RegexOptions.IgnoreCase);
        #endregion

        #region ISQLProResultSetQueryDetailsHelper
        public IList<string> TablePathFromQuery(string query, SQLProDBC dbc)
        {
            if (string.IsNullOrEmpty(query))
                return null;

            // Queries over 1000 characters, and any query containing "join" even inside a longer
            // word, are not analysed and give null.
            if (query.Length > 1000)
                return null;

            if (-1 != query.IndexOf("join", StringComparison.OrdinalIgnoreCase))
                return null;

            Match match = tableNameRegex.Match(query);
            if (null == match)
                return null;

            if (match.Groups.Count <= 1)
                return null;

            // Table with schema may look like "schema.tablename" or
            // "[schema name].[tablename]".  For tables write a helper
            // that will split into tokens. IE List containing
            // {"schema", "tablename"} or {"schema name", "tablename"} respectively.
            string table = match.Groups[1].Value;

            // When the pattern finds no FROM clause, group 1 is empty and this check returns null.
            if (string.IsNullOrEmpty(table))
                return null;

            // Example: "SELECT * FROM dbo.Orders;" gives group 1 "dbo.Orders" and the path [dbo,
            // Orders].
            return table.Split(new char[] { '.' }).ToList();
        }

        public IList<string> LoadPrimaryKeys(IList<string> tablePath, SQLProDBC dbc)
        {
            if (null == tablePath || 0 == tablePath.Count())
                return null;

            // A one-part or two-part path uses the connection's own database.
            string database = dbc.Database;
            // At index zero is the database - IE: [DotNetDummyContext] . [dbo] . [Shopping Carts]
            if (3 == tablePath.Count())
            {
                // Example: [Shop, dbo, Carts] queries database Shop for dbo.Carts. The RemoveAt
                // below changes the caller's list itself, leaving [dbo, Carts].
                database = tablePath.First();
                // Anything except the database.
                // So, at 0 is schema name, at 1 is table name
                tablePath.RemoveAt(0);
            }

            string schemaAndTableName = string.Join(".", tablePath);
            List<string> results = new List<string>();

            // The clone carries the changed database, so the caller's connection details keep
            // their own.
            SQLProDBC queryDbc = dbc.Clone();
            queryDbc.Database = database;
            string error = string.Empty;

            SQLProDatabaseConnectionPool.ExecuteQuery(delegate (SQLProDatabaseClient client, ref string errorMessage)
            {
                string query = dbc.QueryLoader.QueryByTitle("List_PrimaryKeysForTable");
                // Schema and table name should be escaped
                query = query.Replace("{SCHEMA_AND_TABLE_NAME}", schemaAndTableName.Replace("'", "''"));

                DatabaseResultSet resultSet = client.ExecuteQuery(query, ref errorMessage);
                while (resultSet.Next(ref errorMessage))
                {
                    results.Add(resultSet.StringForColumnIndex(0));
                }
            }, queryDbc, ref error, true, false);

            // Key column names come from column 0 of each row, in result order.
            return results;
        }
        
        public IList<SQLProResultsForeignKeyModel> LoadForeignKeys(IList<string> tablePath, SQLProDBC dbc)
        {
            var results = new List<SQLProResultsForeignKeyModel>();
            
            MSSQLAlterForeignKeysLogic foreignKeysLogic = new MSSQLAlterForeignKeysLogic(tablePath, dbc);

            string error = string.Empty;
            var foreignKeys = foreignKeysLogic.LoadForeignKeys(ref error, dbc);

            // Unlike LoadPrimaryKeys, finding no keys returns null rather than an empty list.
            if (null == foreignKeys || 0 == foreignKeys.Count)
                return null;

            foreach (var localForeignKey in foreignKeys)
            {
                // Keys without a target table are skipped, so the result can be an empty list when
                // every key lacks one.
                if (localForeignKey.TargetTable == null || localForeignKey.TargetTable.Count() == 0)
                    continue;

                var foreignKey = new SQLProResultsForeignKeyModel(localForeignKey.TargetTable);

                foreach (var columnMap in localForeignKey.ColumnMapping)
                {
                    // Current table column name, column that points to
                    foreignKey.AddColumnMapping(columnMap.LocalColumn, columnMap.TargetColumn);
                }

                results.Add(foreignKey);
            }

            return results;
        }
        #endregion
    }
}
