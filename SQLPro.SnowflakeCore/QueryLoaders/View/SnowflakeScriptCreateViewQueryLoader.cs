/*
 * Recovers a view's creation text by running the "List_ViewsInDatabase" query on a pooled
 * connection. It scans the rows for one whose first column equals the path's first part and whose
 * second column equals its last part, and takes the text from the third column. A missing or empty
 * result becomes an SQL comment that reports the failure instead of a statement.
 */
using System.Collections.Generic;
using System.Linq;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.SnowflakeCore.QueryLoaders.View
{
    class SnowflakeScriptCreateViewQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> viewPath;

        /// <summary>
        /// The view's own definition (its whole CREATE VIEW statement), picked by schema and name
        /// from the database's views.
        /// </summary>
        internal static string CreationQueryForView(IEnumerable<string> viewPath, SQLProDBC dbc)
        {
            string error = string.Empty;
            string definition = null;

            SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
            {
                // The result is reset at the start of each run of the callback, so a value from an
                // earlier run cannot carry over.
                definition = null;

                string query = dbc.QueryLoader.QueryByTitle("List_ViewsInDatabase");

                DatabaseResultSet resultSet = client.ExecuteQuery(query, ref errorMessage);
                while (resultSet.Next(ref errorMessage))
                {
                    // Only the first and last path parts are compared, exactly and
                    // case-sensitively; for a one-part path, both columns are compared with that
                    // same part. If several rows match, the last one wins.
                    if (resultSet.StringForColumnIndex(0) == viewPath.First() &&
                        resultSet.StringForColumnIndex(1) == viewPath.Last())
                    {
                        definition = resultSet.StringForColumnIndex(2);
                    }
                }
            },
                dbc,
                // No need to set an error if it fails; caller must handle
                ref error, true);

            if (string.IsNullOrEmpty(definition))
            {
                return string.Format("-- Failed to load creation query for view {0}.", string.Join(".", viewPath));
            }

            // Whitespace is trimmed before the semicolon check, so text ending "SELECT 1" followed
            // by a newline becomes "SELECT 1;", while text already ending in ";" is kept as it is.
            definition = definition.Trim();
            return definition.EndsWith(";") ? definition : definition + ";";
        }

        internal SnowflakeScriptCreateViewQueryLoader(IEnumerable<string> viewPath)
        {
            this.viewPath = viewPath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return SnowflakeScriptCreateViewQueryLoader.CreationQueryForView(this.viewPath, dbc);
        }
    }
}
