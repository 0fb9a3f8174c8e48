/*
 * Supplies autocomplete word lists for a Postgres connection. Keywords and function names come
 * from two JSON resources, loaded once per process and shared by every instance. Schema, table and
 * column names are fetched from the database by DoLoadAutocomplete, which fills three local sorted
 * sets and then swaps them into the instance fields under lockObject. The AllSchemas, AllTables
 * and AllColumns getters read those fields under the same lock, and until a load completes they
 * return the empty lists set by the constructor.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Resources;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresAutocompleteHelper : SQLProAutocompleteHelper
    {
        public PostgresAutocompleteHelper(SQLProDBC dbc) : base(dbc)
        {
            schemas = new List<string>();
            tables = new List<string>();
            columns = new List<string>();
        }

        #region Static Content
        private static SQLProKeywordHelper keywordsHelper;
        private static IEnumerable<string> keywords;
        private static IEnumerable<string> functions;

        /// <summary>
        /// Runs once before the type is first used, so every instance returns the same keyword and
        /// function sequences.
        /// </summary>
        static PostgresAutocompleteHelper()
        {
            keywordsHelper = new SQLProKeywordHelper("PostgresKeywords.json", "PostgresFunctions.json");
            keywords = keywordsHelper.Keywords();
            functions = keywordsHelper.Functions();
        }
        #endregion Static Content

        public override IEnumerable<string> AllKeywords()
        {
            return keywords;
        }

        public override IEnumerable<string> AllFunctions()
        {
            return functions;
        }

        /// <summary>
        /// The sets are built locally and published only after the query block returns, so readers
        /// never see a half-filled set. The error text from the pool is not passed on, and the sets
        /// are swapped in even after an error, holding whatever rows were read.
        /// </summary>
        protected override void DoLoadAutocomplete()
        {
            SortedSet<string> schemaNames = new SortedSet<string>();
            SortedSet<string> tableNames = new SortedSet<string>();
            SortedSet<string> columnNames = new SortedSet<string>();

            SQLProDatabaseConnectionPool.ExecuteQueryBlock executeQueryBlock =
                delegate (SQLProDatabaseClient client, ref string errorMessage)
                {
                    errorMessage = string.Empty;

                    var listEntries = dbc.QueryLoader.QueryByTitle("List_EntriesForAutocomplete");
                    var resultSet = client.ExecuteQuery(listEntries, ref errorMessage);

                    while (resultSet.Next(ref errorMessage))
                    {
                        // We want to add to unique sorted lists the schema names,  table names and column names that all possible auto complete entries
                        var schemaName = resultSet.StringForColumnIndex(1);
                        // SortedSet drops duplicates, so a schema name repeated on every row of
                        // its columns is stored once, in sorted order.
                        schemaNames.Add(schemaName);

                        var tableName = resultSet.StringForColumnIndex(2);
                        tableNames.Add(tableName);

                        var columnName = resultSet.StringForColumnIndex(3);
                        columnNames.Add(columnName);
                    }
                };
            string error = string.Empty;

            SQLProDatabaseConnectionPool.ExecuteQuery(executeQueryBlock, this.dbc, ref error, true, false);

            lock (lockObject)
            {
                this.schemas = schemaNames;
                this.tables = tableNames;
                this.columns = columnNames;
            }
        }

        /// <summary>
        /// Created by a field initializer, which C# runs before the base constructor, so the lock
        /// object already exists while the base constructor runs.
        /// </summary>
        private object lockObject = new object();

        private IEnumerable<string> schemas;
        private IEnumerable<string> tables;
        private IEnumerable<string> columns;

        public override IEnumerable<string> AllSchemas()
        {
            lock (lockObject)
            {
                // The lock guards only the read of the reference. Callers get the set itself,
                // which a later load replaces rather than changes.
                return schemas ?? new List<string>();
            }
        }

        public override IEnumerable<string> AllTables()
        {
            lock (lockObject)
            {
                return tables ?? new List<string>();
            }
        }

        public override IEnumerable<string> AllColumns()
        {
            lock (lockObject)
            {
                return columns ?? new List<string>();
            }
        }
    }
}
