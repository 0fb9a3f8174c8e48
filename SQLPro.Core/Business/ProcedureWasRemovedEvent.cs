/*
 * A callback type that carries the connection and the path of a removed procedure.
 */
using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public delegate void ProcedureWasRemovedEvent(SQLProDBC dbc, IEnumerable<string> procedurePath);
}
