/*
 * An interface for finding sample databases, made of a begin method, a loaded event carrying the
 * list, and the list property.
 */
using System.Collections.Generic;

namespace SQLPro.Core.Business
{
    public interface ISQLProSampleHelper
    {
        event System.Action<List<SQLProSampleDatabaseModel>> OnSampleDatabasesLoaded;
        void BeginSearchingForSampleDatabases();
        List<SQLProSampleDatabaseModel> SampleDatabases { get; }
    }
}
