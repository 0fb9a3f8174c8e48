/*
 * Answers questions about a result set's source table for Postgres. TablePathFromQuery guesses a
 * table path from a simple single-table SELECT. LoadPrimaryKeys and LoadForeignKeys take such a
 * path and return the table's key columns and its foreign-key mappings. Primary keys are read
 * through a cloned connection pointed at the path's database, and foreign keys come from
 * PostgresAlterForeignKeysLogic.
 */
using System.Collections.Generic;
using System.Linq;
using SQLPro.Core.Business;
using SQLPro.Core.Business.EditResults;
using SQLPro.PostgresCore.AlterTable;

namespace SQLPro.PostgresCore.Business
{
    using System;
    using System.Text.RegularExpressions;
    /// <summary>
    /// Responsible for loading the specific details of the result set
    /// </summary>
    public class PostgresResultSetQueryDetailsHelper : ISQLProResultSetQueryDetailsHelper
    {
        static System.Text.RegularExpressions.Regex tableNameRegex;

        static PostgresResultSetQueryDetailsHelper()
        {
            // Group 1 captures the text after FROM up to whitespace, a comma or a semicolon, plus
            // any further comma-separated names.
            tableNameRegex = new System.Text.RegularExpressions.Regex(@"FROM\s+(([^\s,;]+)(?:[;\s]*,\s*([^ ,]+))*)[;\s]*", RegexOptions.IgnoreCase);
        }

        public IList<string> TablePathFromQuery(string query, SQLProDBC dbc)
        {
            // Empty queries, queries over 1000 characters and any query containing the letters
            // join, even inside another word, return null.
            if (string.IsNullOrEmpty(query) || query.Length > 1000)
                return null;

            // We don't care about join results
            if (-1 != query.IndexOf("join", System.StringComparison.OrdinalIgnoreCase))
                return null;

            // Matches anything of the format FROM TABLENAME (with optional schema)
            var match = tableNameRegex.Match(query);
            if( null == match)
                return null;

            if (match.Groups.Count <= 1)
                return null;

            // When no FROM is found the match fails and this group's Value is empty, so the method
            // returns null below.
            var result = match.Groups[1].Value;
            if (string.IsNullOrEmpty(result))
                return null;

            // Have  table path.
            return result.Split('.').ToList();
        }

        public IList<string> LoadPrimaryKeys(IList<string> tablePath, SQLProDBC dbc)
        {
            if (tablePath == null || tablePath.Count() == 0)
                return null;

            // In order to find primary keys we look to the database
            // which the table lives.
            var database = dbc.Database;
            var tableName = tablePath.Last();
            // A three-part path is database.schema.table, so ["sales", "public", "orders"]
            // connects to database sales and escapes the remaining ["public", "orders"]. Shorter
            // paths use the connection's own database.
            if (3 == tablePath.Count())
            {
                database = tablePath.First();
                tablePath.RemoveAt(0);
            }

            var escapedTablePath = PostgresEscaper.Instance.EscapeTablePath(tablePath);

            var results = new List<string>();

            SQLProDatabaseConnectionPool.ExecuteQueryBlock executeQueryBlock =
                delegate (SQLProDatabaseClient client, ref string errorMessage)
                {
                    var listColumns = dbc.QueryLoader.QueryByTitle("List_PrimaryKeysForTable");

                    listColumns = listColumns.Replace("{ESCAPED_TABLE_PATH}", escapedTablePath);

                    var resultSet = client.ExecuteQuery(listColumns, ref errorMessage);
                    while (resultSet.Next(ref errorMessage))
                    {
                        results.Add(resultSet.StringForColumnIndex(0));
                    }
                };


            // The clone carries the chosen database, so the passed connection details keep their
            // own database setting.
            var dbcCloned = dbc.Clone();
            dbcCloned.Database = database;

            string loadError = string.Empty;
            SQLProDatabaseConnectionPool.ExecuteQuery(executeQueryBlock, dbcCloned, ref loadError, true, false);
            // Errors are dropped, so a failed query returns an empty list, unlike the null
            // returned for an empty path.
            return results;
        }

        public IList<SQLProResultsForeignKeyModel> LoadForeignKeys(IList<string> tablePath, SQLProDBC dbc)
        {
            var foreignKeysLogic = new PostgresAlterForeignKeysLogic(tablePath, dbc);

            var errorMessage = string.Empty;
            var foreignKeys = foreignKeysLogic.LoadForeignKeys(ref errorMessage, dbc);

            // Null, not an empty list, is returned when the table has no foreign keys or they
            // could not be loaded, and the load error is discarded.
            if (null == foreignKeys || foreignKeys.Count == 0)
                return null;

            var results = new List<SQLProResultsForeignKeyModel>();

            foreach (var foreignKey in foreignKeys)
            {
                // Keys without a target table are skipped.
                if (null == foreignKey.TargetTable || 0 == foreignKey.TargetTable.Count)
                    continue;

                var result = new SQLProResultsForeignKeyModel(foreignKey.TargetTable);
                
                foreach( var columnMap in foreignKey.ColumnMapping)
                {
                    result.AddColumnMapping(columnMap.LocalColumn, columnMap.TargetColumn);
                }

                results.Add(result);
            }

            return results;
        }
    }
}
