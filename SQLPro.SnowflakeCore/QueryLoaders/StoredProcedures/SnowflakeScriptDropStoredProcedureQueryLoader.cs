/*
 * Builds DROP PROCEDURE statements, one for each procedure row that the creation loader returns
 * for the path, because a procedure is dropped by its name together with its argument types. When
 * no row comes back, one statement with an empty argument list is written for the path itself. The
 * loader object only stores the path and hands it to the static builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.SnowflakeCore.Business;

namespace SQLPro.SnowflakeCore.QueryLoaders.StoredProcedures
{
    class SnowflakeScriptDropStoredProcedureQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> procedurePath;

        /// <summary>
        /// A procedure is dropped by its name and argument types: "(A NUMBER, B VARCHAR)" gives
        /// "(NUMBER, VARCHAR)".
        /// </summary>
        internal static string DropQueryForProcedure(IEnumerable<string> procedurePath, SQLProDBC dbc)
        {
            StringBuilder outQuery = new StringBuilder();

            foreach (var procedure in SnowflakeScriptCreateStoredProcedureQueryLoader.ProceduresForPath(procedurePath, dbc))
            {
                // The third field holds the argument list as text. Parts that are empty after
                // trimming are skipped, so "()" gives an empty type list rather than one blank
                // type.
                var argumentTypes = procedure[2].Trim().TrimStart('(').TrimEnd(')')
                    .Split(',')
                    .Where(argument => argument.Trim().Length != 0)
                    .Select(argument => argument.Trim().Split(' ').Last());

                outQuery.AppendFormat("DROP PROCEDURE {0}({1});\r\n",
                    SnowflakeEscaper.Instance.EscapeTablePath(new string[] { procedure[0], procedure[1] }),
                    string.Join(", ", argumentTypes));
            }

            // The builder is still empty only when the loop met no procedure row.
            if (outQuery.Length == 0)
            {
                outQuery.AppendFormat("DROP PROCEDURE {0}();\r\n", SnowflakeEscaper.Instance.EscapeTablePath(procedurePath));
            }

            return outQuery.ToString();
        }

        internal SnowflakeScriptDropStoredProcedureQueryLoader(IEnumerable<string> procedurePath)
        {
            this.procedurePath = procedurePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return SnowflakeScriptDropStoredProcedureQueryLoader.DropQueryForProcedure(this.procedurePath, dbc);
        }
    }
}
