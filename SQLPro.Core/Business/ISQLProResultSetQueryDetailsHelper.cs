/*
 * Engine lookups for a result set's source table: the table path a query reads, then that path's
 * primary and foreign keys, each read through the given connection.
 */
using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public interface ISQLProResultSetQueryDetailsHelper
    {
        IList<string> TablePathFromQuery(string query, SQLProDBC dbc);
        IList<string> LoadPrimaryKeys(IList<string> tablePath, SQLProDBC dbc);
        IList<SQLProResultsForeignKeyModel> LoadForeignKeys(IList<string> tablePath, SQLProDBC dbc);
    }
}
