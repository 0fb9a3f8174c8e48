using System.Collections.Generic;
using Newtonsoft.Json;

namespace SQLPro.Core.Business
{
    public delegate void ForeignKeysLoadedHandler(IEnumerable<SQLProResultsForeignKeyModel> foreignKeys,
                                                  string resultSetHelperId,
                                                  string resultSetId,
                                                  SQLProDBC dbc);
}
