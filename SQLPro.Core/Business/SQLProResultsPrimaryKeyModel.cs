/*
 * Defines only the callback type for loaded primary keys, which carries the table path, its key
 * column names, two ids matching the result set, and the connection.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SQLPro.Core.Business
{
    public delegate void PrimaryKeysLoadedHandler(IEnumerable<string> tablePath,
                                                  IEnumerable<string> primaryKeyColumnNames,
                                                  string resultSetHelperId,
                                                  string resultSetId,
                                                  SQLProDBC dbc);
}
