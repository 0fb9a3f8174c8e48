/*
 * Tells the database trees that a table, view or procedure was dropped, so the sections holding
 * it can take it out.
 */
using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public static class SQLProNotificationHelper
    {
        public static event TableWasRemovedEvent OnTableWasRemoved;
        public static event ViewWasRemovedEvent OnViewWasRemoved;
        public static event ProcedureWasRemovedEvent OnProcedureWasRemoved;

        public static void RaiseTableWasRemoved(SQLProDBC dbc, IEnumerable<string> tablePath)
        {
            OnTableWasRemoved?.Invoke(dbc, tablePath);
        }

        public static void RaiseViewWasRemoved(SQLProDBC dbc, IEnumerable<string> viewPath)
        {
            OnViewWasRemoved?.Invoke(dbc, viewPath);
        }

        public static void RaiseProcedureWasRemoved(SQLProDBC dbc, IEnumerable<string> procedurePath)
        {
            OnProcedureWasRemoved?.Invoke(dbc, procedurePath);
        }
    }
}
