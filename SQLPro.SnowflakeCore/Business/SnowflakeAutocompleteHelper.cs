/*
 * Supplies autocomplete word lists for a Snowflake connection. Keywords and functions come from
 * two JSON resources, read once per process by the static constructor. Table and column names are
 * fetched from the database by DoLoadAutocomplete, which runs a stored query on a pooled
 * connection, gathers the names into sorted sets and swaps them into the instance fields under a
 * lock. The All* getters take the same lock, so a reader sees either the previous lists or the new
 * pair, never one of each. Schemas are not offered: AllSchemas returns an empty list.
 */
using System.Collections.Generic;
using Jalsanix.Core.Business;
using SQLPro.Core.Business;
using SQLPro.Resources;

namespace SQLPro.SnowflakeCore.Business
{
    public class SnowflakeAutocompleteHelper : SQLProAutocompleteHelper
    {
        /// <summary>
        /// Both name lists start empty, so the getters return an empty list rather than null before
        /// the first load completes.
        /// </summary>
        public SnowflakeAutocompleteHelper(SQLProDBC dbc)
            : base(dbc)
        {
            tables = new List<string>();
            columns = new List<string>();
        }

        private IEnumerable<string> tables;
        private IEnumerable<string> columns;

        private static SQLProKeywordHelper keywordsHelper;
        private static IEnumerable<string> keywords;
        private static IEnumerable<string> functions;

        /// <summary>
        /// Runs once before the class is first used, so every instance shares the same keyword and
        /// function lists.
        /// </summary>
        static SnowflakeAutocompleteHelper()
        {
            keywordsHelper = new
                SQLProKeywordHelper("SnowflakeKeywords.json", "SnowflakeFunctions.json");
            keywords = keywordsHelper.Keywords();
            functions = keywordsHelper.Functions();
        }

        public override IEnumerable<string> AllKeywords()
        {
            return keywords;
        }

        public override IEnumerable<string> AllFunctions()
        {
            return functions;
        }

        /// <summary>
        /// Guards the pair of table and column fields; it is per instance, so separate helpers do
        /// not block each other.
        /// </summary>
        object lockObject = new object();
        protected override void DoLoadAutocomplete()
        {
            // SortedSet drops duplicates, so a table with five columns is listed once, and a
            // column name found in several tables is also listed once.
            var tableNames = new SortedSet<string>();
            var columnNames = new SortedSet<string>();

            SQLProDatabaseConnectionPool.ExecuteQueryBlock blockToExecute = (SQLProDatabaseClient client, ref string errorMessage) =>
            {
                errorMessage = string.Empty;

                var query = dbc.QueryLoader.QueryByTitle("List_EntriesForAutocomplete");

                var resultSet = client.ExecuteQuery(query, ref errorMessage);

                // Each row holds schema, table and column at positions 0, 1 and 2; only the table
                // and column are stored.
                while (resultSet.Next(ref errorMessage))
                {
                    var schema = resultSet.StringForColumnIndex(0);
                    var table = resultSet.StringForColumnIndex(1);
                    var column = resultSet.StringForColumnIndex(2);

                    tableNames.Add(table);
                    columnNames.Add(column);
                }
            };

            string error = string.Empty;
            // Any failure text goes into error, which is not checked here, so a failed load still
            // replaces the lists with whatever rows were read.
            SQLProDatabaseConnectionPool.ExecuteQuery(blockToExecute, dbc, ref error, true, false);

            // Both fields are assigned in one locked step so that AllTables and AllColumns never
            // return lists from different loads.
            lock (lockObject)
            {
                this.tables = tableNames;
                this.columns = columnNames;
            }
        }

        public override IEnumerable<string> AllSchemas()
        {
            lock(lockObject)
                return new List<string>();
        }

        public override IEnumerable<string> AllTables()
        {
            // The stored set is not changed after assignment, so a caller may enumerate the
            // returned reference after the lock is released.
            lock(lockObject)
                return tables ?? new List<string>();
        }

        public override IEnumerable<string> AllColumns()
        {
            lock (lockObject)
                return columns ?? new List<string>();
        }
    }
}
