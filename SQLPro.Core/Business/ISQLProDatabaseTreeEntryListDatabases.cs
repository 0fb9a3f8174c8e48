using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public interface ISQLProDatabaseTreeEntryListDatabases
    {
		// A list of all possible names of this database
        IEnumerable<string> PossibleDatabaseNames { get; }
    }
}
