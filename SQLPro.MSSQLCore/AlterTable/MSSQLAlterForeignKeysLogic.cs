/*
 * Reads a table's foreign keys from SQL Server into models. LoadForeignKeys resolves the database,
 * schema and table from TablePath and runs the List_ForeignKeysForTable query through the
 * connection pool. It then folds the result, one row per key column, into one MSSQLForeignKeyModel
 * per key name, each with its referenced table, Actions labels and column pairs.
 */
using SQLPro.Core.Business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLPro.MSSQLCore.AlterTable
{
    public class MSSQLAlterForeignKeysLogic
    {
        private IList<string> TablePath { get; set; }
        private SQLProDBC DBC { get; set; }

        public MSSQLAlterForeignKeysLogic(IList<string> tablePath, SQLProDBC dbc)
        {
            TablePath = tablePath;
            DBC = dbc;
        }

        /// <summary>
        /// Labels indexed by the numeric referential action read for each key, so a value of 1
        /// selects "Cascade".
        /// </summary>
        public static readonly string[] Actions = new string[] { "No action", "Cascade", "Set NULL", "Set Default" };

        /// <summary>
        /// Uses the dbc argument, not the DBC property, for the database, the query loader and the
        /// clone; error receives any message from the pool.
        /// </summary>
        public IList<MSSQLForeignKeyModel> LoadForeignKeys(ref string error, SQLProDBC dbc)
        {
            var results = new Dictionary<string, MSSQLForeignKeyModel>();

            var tableName = TablePath.Last();
            var database = dbc.Database;

            var tableSchema = string.Empty;

            // A path such as [Sales, dbo, Orders] yields database Sales and schema dbo, while
            // [dbo, Orders] keeps the connection's database and a one-part path leaves the schema
            // empty.
            if (3 == TablePath.Count())
            {
                database = TablePath.First();
                tableSchema = TablePath[1];
            }
            else if(2 == TablePath.Count())
            {
                tableSchema = TablePath[0];
            }

            var queryDbc = dbc.Clone();
            queryDbc.Database = database;

            SQLProDatabaseConnectionPool.ExecuteQuery(
                delegate (SQLProDatabaseClient client, ref string errorMessage)
            {
                // Rebuilt from empty whenever the delegate runs, so only rows from the last run
                // reach the returned list.
                results = new Dictionary<string, MSSQLForeignKeyModel>();

                var query = dbc.QueryLoader.QueryByTitle("List_ForeignKeysForTable");

                query = query.Replace("{SCHEMA_NAME}", tableSchema);

                query = query.Replace("{TABLE_NAME}", tableName);

                var rs = client.ExecuteQuery(query, ref errorMessage);

                while (rs.Next(ref errorMessage))
                {
                    var keyName = rs.StringForColumn("keyName");

                    MSSQLForeignKeyModel keyModel = null;

                    // Rows sharing a key name are columns of one composite key: the first row
                    // creates the model and sets its key-level fields, and later rows only add
                    // column pairs.
                    if (results.ContainsKey(keyName))
                    {
                        keyModel = results[keyName];
                    }
                    else
                    {
                        keyModel = new MSSQLForeignKeyModel();
                        results[keyName] = keyModel;

                        keyModel.LocalTable = TablePath;
                        keyModel.KeyName = keyName;
                        var referencedSchema = rs.StringForColumn("referencedTableSchema");
                        var referencedTable = rs.StringForColumn("referencedTableName");

                        // Always two parts, schema then table, unlike LocalTable, which keeps the
                        // caller's path as given.
                        keyModel.TargetTable = new List<string>() { referencedSchema, referencedTable };

                        var updateAction = (uint)rs.NumberForColumn("update_referential_action");
                        var deleteAction = (uint)rs.NumberForColumn("delete_referential_action");

                        keyModel.OnUpdate = Actions[updateAction];
                        keyModel.OnDelete = Actions[deleteAction];
                    }

                    var columnMapModel = new MSSQLForeignKeyColumnMapModel();

                    columnMapModel.LocalColumn = rs.StringForColumn("localColumnName");
                    columnMapModel.TargetColumn = rs.StringForColumn("referencedColumnName"); 

                    // On each row the list is replaced by copies of its existing pairs, or created
                    // empty on the first row, before the new pair is appended.
                    keyModel.ColumnMapping = keyModel.ColumnMapping?.Select(c => c.Clone()).ToList() ?? new List<MSSQLForeignKeyColumnMapModel>();

                    keyModel.ColumnMapping.Add(columnMapModel);
                }
            }
            , queryDbc
            , ref error
            , true
            , false);

            return results.Values.ToList();
        }
    }

    public class MSSQLForeignKeyColumnMapModel
    {
        public string LocalColumn { get; set; }
        public string TargetColumn { get; set; }

        public MSSQLForeignKeyColumnMapModel Clone()
        {
            return new MSSQLForeignKeyColumnMapModel
            {
                LocalColumn = LocalColumn,
                TargetColumn = TargetColumn
            };
        }
    }

    public class MSSQLForeignKeyModel
    {
        public string KeyName { get; set; }
        public IList<string> LocalTable { get; set; }
        public IList<string> TargetTable { get; set; }
        public IList<MSSQLForeignKeyColumnMapModel> ColumnMapping { get; set; }

        public string OnUpdate { get; set; }
        public string OnDelete { get; set; }

        public string Comment { get; set; }
        public bool IsNewKey { get; set; }
        public MSSQLForeignKeyModel ModifiedKey { get; set; }
    }
}
