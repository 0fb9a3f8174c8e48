/*
 * A callback type that carries the connection and the path of a removed table.
 */
using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public delegate void TableWasRemovedEvent(SQLProDBC dbc, IEnumerable<string> tablePath);
}
