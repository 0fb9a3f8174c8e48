/*
 * Produces a script that drops a stored procedure and then recreates it, by joining the output of
 * the drop and create procedure builders. The drop script already ends with GO and a line break.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.MSSQLCore.QueryLoaders.StoredProcedures
{
    class MSSQLScriptDropAndCreateStoredProcedureQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> procedurePath;

        internal MSSQLScriptDropAndCreateStoredProcedureQueryLoader(IEnumerable<string> procedurePath)
        {
            this.procedurePath = procedurePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            string dropQuery = MSSQLScriptDropStoredProcedureQueryLoader.DropQueryForProcedure(this.procedurePath, dbc);
            string createQuery = MSSQLScriptCreateStoredProcedureQueryLoader.CreationQueryForStoredProcedure(this.procedurePath, dbc);

            return string.Format("{0}{1}", dropQuery, createQuery);
        }
    }
}
