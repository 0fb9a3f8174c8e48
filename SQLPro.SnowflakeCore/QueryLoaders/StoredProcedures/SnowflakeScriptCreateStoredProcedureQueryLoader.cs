/*
 * Scripts CREATE OR REPLACE PROCEDURE statements for a Snowflake procedure path. ProceduresForPath
 * reads every row of the query titled List_ProceduresInDatabase and keeps the rows matching the
 * path. CreationQueryForStoredProcedure turns each kept row into one statement, so every overload
 * of the name is scripted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.SnowflakeCore.Business;

namespace SQLPro.SnowflakeCore.QueryLoaders.StoredProcedures
{
    class SnowflakeScriptCreateStoredProcedureQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> procedurePath;

        internal SnowflakeScriptCreateStoredProcedureQueryLoader(IEnumerable<string> procedurePath)
        {
            this.procedurePath = procedurePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return SnowflakeScriptCreateStoredProcedureQueryLoader.CreationQueryForStoredProcedure(this.procedurePath, dbc);
        }

        /// <summary>
        /// The database's procedures that the path names (the last element is the procedure, a
        /// first element before it its schema), one row each overload: schema, name, argument
        /// signature, return type, language, body.
        /// </summary>
        internal static List<string[]> ProceduresForPath(IEnumerable<string> procedurePath, SQLProDBC dbc)
        {
            string error = string.Empty;
            var procedures = new List<string[]>();

            SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
            {
                procedures.Clear();

                string query = dbc.QueryLoader.QueryByTitle("List_ProceduresInDatabase");

                DatabaseResultSet resultSet = client.ExecuteQuery(query, ref errorMessage);
                while (resultSet.Next(ref errorMessage))
                {
                    // Reads columns 0 to 5 of the row as strings, in the order the summary above
                    // lists them.
                    var row = Enumerable.Range(0, 6).Select(index => resultSet.StringForColumnIndex((uint)index)).ToArray();

                    // Matching is exact and case-sensitive. For ["PUBLIC", "P"], a row must have
                    // name P and schema PUBLIC; for ["P"], any schema matches. With three
                    // elements, the first one is compared as the schema.
                    if (row[1] == procedurePath.Last() &&
                        (procedurePath.Count() < 2 || row[0] == procedurePath.First()))
                    {
                        procedures.Add(row);
                    }
                }
            },
                dbc,
                // No need to set an error if it fails; caller must handle
                ref error, true);

            return procedures;
        }

        public static string CreationQueryForStoredProcedure(IEnumerable<string> procedurePath, SQLProDBC dbc)
        {
            StringBuilder outQuery = new StringBuilder();

            foreach (var procedure in ProceduresForPath(procedurePath, dbc))
            {
                // Schema and name are escaped together as one path. The signature follows the name
                // directly, and the body is trimmed and placed between the $$ lines.
                outQuery.AppendFormat("CREATE OR REPLACE PROCEDURE {0}{1}\r\nRETURNS {2}\r\nLANGUAGE {3}\r\nAS\r\n$$\r\n{4}\r\n$$;\r\n",
                    SnowflakeEscaper.Instance.EscapeTablePath(new string[] { procedure[0], procedure[1] }),
                    procedure[2], procedure[3], procedure[4], procedure[5].Trim());
            }

            // The error from ProceduresForPath isn't read here, so a failed query and a path with
            // no match both produce this SQL comment line.
            if (outQuery.Length == 0)
            {
                outQuery.AppendFormat("-- Failed to load creation query for stored procedure {0} in database {1}.",
                    string.Join(".", procedurePath),
                    dbc.Database);
            }

            return outQuery.ToString();
        }
    }
}
