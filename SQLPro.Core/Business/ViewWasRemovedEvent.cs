/*
 * A callback type that carries the connection and the path of a removed view.
 */
using System.Collections.Generic;
namespace SQLPro.Core.Business
{
    public delegate void ViewWasRemovedEvent(SQLProDBC dbc, IEnumerable<string> viewPath);
}
