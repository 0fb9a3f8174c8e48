/*
 * Produces a script that drops a stored procedure and then recreates it, taking the drop text and
 * the creation text from the two single-purpose loaders for the same procedure path.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;

namespace SQLPro.SnowflakeCore.QueryLoaders.StoredProcedures
{
    class SnowflakeScriptDropAndCreateStoredProcedureQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> procedurePath;

        internal SnowflakeScriptDropAndCreateStoredProcedureQueryLoader(IEnumerable<string> procedurePath)
        {
            this.procedurePath = procedurePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            string dropQuery = SnowflakeScriptDropStoredProcedureQueryLoader.DropQueryForProcedure(this.procedurePath, dbc);
            string createQuery = SnowflakeScriptCreateStoredProcedureQueryLoader.CreationQueryForStoredProcedure(this.procedurePath, dbc);

            // Each drop statement already ends in a line break, so this leaves one blank line
            // before the creation text.
            return string.Format("{0}\r\n{1}", dropQuery, createQuery);
        }
    }
}
