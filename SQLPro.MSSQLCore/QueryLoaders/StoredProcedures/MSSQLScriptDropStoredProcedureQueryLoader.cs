/*
 * Builds a guarded DROP PROCEDURE script for a procedure path. It only formats text and runs no
 * query against the database.
 */
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.QueryLoader;
using SQLPro.MSSQLCore.Business;

namespace SQLPro.MSSQLCore.QueryLoaders.StoredProcedures
{
    class MSSQLScriptDropStoredProcedureQueryLoader : HSQueryLoader
    {
        private IEnumerable<string> procedurePath;

        internal static string DropQueryForProcedure(IEnumerable<string> procedurePath, SQLProDBC dbc)
        {
            string tablePath = MSSQLEscaper.Instance.EscapeTablePath(procedurePath);

            // https://smallbusiness.chron.com/drop-stored-procedure-using-if-statement-sql-85133.html
            return string.Format("IF EXISTS ( SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsProcedure') = 1 )\r\n\tDROP PROCEDURE {0}\r\nGO\r\n", tablePath);
        }

        internal MSSQLScriptDropStoredProcedureQueryLoader(IEnumerable<string> procedurePath)
        {
            this.procedurePath = procedurePath;
        }

        protected override string PerformLoadQuery(SQLProDBC dbc)
        {
            return MSSQLScriptDropStoredProcedureQueryLoader.DropQueryForProcedure(this.procedurePath, dbc);
        }
    }
}
