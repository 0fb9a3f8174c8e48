/*
 * Supplies SQL Server autocomplete candidates. The static constructor loads keywords and functions
 * once per process from two JSON resources, and every instance shares them. DoLoadAutocomplete
 * fetches schema, table and column names for one connection. It runs a single titled query through
 * the connection pool and collects each result column into a sorted set with duplicates removed.
 * It then swaps all three sets in under a lock, and the getters take the same lock.
 */
using System.Collections.Generic;
using System.Collections;
using SQLPro.Core;
using SQLPro.Core.Business;
using SQLPro.Resources;
using SQLPro.MSSQLCore.QueryLoaders.Table;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLAutocompleteHelper : SQLProAutocompleteHelper
    {
        #region Member Variables
        /// <summary>
        /// These start as empty lists, so the getters return nothing until the first load finishes.
        /// This class replaces them whole and never adds to them.
        /// </summary>
        IEnumerable<string> schemas, tables, columns;
        readonly object lockObject = new object();
        /// <summary>
        /// Static, so all instances share one keyword and function list built by the static
        /// constructor.
        /// </summary>
        static SQLProKeywordHelper keywordsHelper;
        static IEnumerable<string> keywords, functions;
        #endregion

        #region Constructor
        public MSSQLAutocompleteHelper(SQLProDBC dbc) : base(dbc)
        {
            schemas = new List<string>();
            tables = new List<string>();
            columns = new List<string>();
        }

        static MSSQLAutocompleteHelper()
        {
            keywordsHelper = new SQLProKeywordHelper("MSSQLKeywords.json", "MSSQLFunctions.json");
            keywords = keywordsHelper.Keywords();
            functions = keywordsHelper.Functions();
        }
        #endregion

        public override IEnumerable<string> AllKeywords()
        {
            return keywords;
        }

        public override IEnumerable<string> AllFunctions()
        {
            return functions;
        }

        protected override void DoLoadAutocomplete()
        {
            SortedSet<string> schemaNames = new SortedSet<string>();
            SortedSet<string> tableNames = new SortedSet<string>();
            SortedSet<string> columnNames = new SortedSet<string>();

			var errorMessage = string.Empty;

			// Each row holds the schema at index 0, the table at index 1 and the column at index
			// 2. The sets drop repeats, so a table with five columns adds its schema and table
			// name only once.
			SQLProDatabaseConnectionPool.ExecuteQuery(delegate (SQLProDatabaseClient client, ref string errMsg)
			{
				// Clear the error
				errMsg = string.Empty;

				// Prepare our full query
				var query = dbc.QueryLoader.QueryByTitle("List_EntriesForAutocomplete");

				DatabaseResultSet rs = client.ExecuteQuery(query, ref errMsg);

				while (rs.Next(ref errMsg))
				{
					var schemaName = rs.StringForColumnIndex(0);

					schemaNames.Add(schemaName);
					tableNames.Add(rs.StringForColumnIndex(1));
					columnNames.Add(rs.StringForColumnIndex(2));
				}
			}, dbc, ref errorMessage, true, false);

			// The sets are built locally and assigned only here, so a reader gets either the
			// previous set or the finished new one, never one still being filled.
			lock (lockObject)
            {
                this.schemas = schemaNames;
                this.tables = tableNames;
                this.columns = columnNames;
            }
        }

        public override IEnumerable<string> AllSchemas()
        {
            lock (lockObject)
            {
                // This returns the set itself, not a copy. Callers enumerate it after the lock is
                // released, which works because this class never changes a set once it has been
                // assigned.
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
