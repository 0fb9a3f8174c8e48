/*
 * Scripts a stored procedure's creation by filling a titled query template with the procedure,
 * schema and database names, then running it through the connection pool. Each result row supplies
 * two statements, each followed by GO, and then the procedure body.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.MSSQLCore.QueryLoaders.StoredProcedures
{
    class MSSQLScriptCreateStoredProcedureQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> procedurePath;

        internal MSSQLScriptCreateStoredProcedureQueryLoader(IEnumerable<string> procedurePath)
        {
            this.procedurePath = procedurePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return MSSQLScriptCreateStoredProcedureQueryLoader.CreationQueryForStoredProcedure(this.procedurePath, dbc);
        }

        /// <summary>
        /// If no row is read, for example because the query failed, a SQL comment naming the
        /// procedure and database is returned in place of a script.
        /// </summary>
        public static string CreationQueryForStoredProcedure(IEnumerable<string> storedProcedure, SQLProDBC dbc)
        {
            // The placeholders are filled in with raw names: the last path element is the
            // procedure, the first is the schema, and dbc.Database is the database.
            string query = dbc.QueryLoader.QueryByTitle("StoredProcedure_ScriptCreateQuery");
            query = query.Replace("{PROCEDURE_NAME}", storedProcedure.Last());
            query = query.Replace("{SCHEMA}", storedProcedure.First());
            query = query.Replace("{DATABASE}", dbc.Database);

            StringBuilder outQuery = new StringBuilder();
            string errorMessage = string.Empty;
            SQLPro.Core.Business.SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string queryError) =>
                {
                    DatabaseResultSet resultSet = client.ExecuteQuery(query, ref queryError);
                    // Columns 0 and 1 are each followed by a GO batch separator. Column 2, the
                    // creation text, is trimmed and appended with no separator after it.
                    while (resultSet.Next(ref queryError))
                    {
                        outQuery.AppendFormat("{0}\r\nGO\r\n", resultSet.StringForColumnIndex(0));
                        outQuery.AppendFormat("{0}\r\nGO\r\n", resultSet.StringForColumnIndex(1));
                        string createQuery = resultSet.StringForColumnIndex(2).Trim();
                        outQuery.Append(createQuery);

                        // Remove any empty lines
                        outQuery = new StringBuilder(outQuery.ToString().Trim());
                    }
                },
                dbc,
                // No need to set an error if it fails; caller must handle
                ref errorMessage, true);

            if (outQuery.Length == 0)
            {
                outQuery.AppendFormat("-- Failed to load creation query for stored procedure {0} in database {1}.",
                    string.Join(".", storedProcedure),
                    dbc.Database);
            }

            return outQuery.ToString();
        }
    }
}
