/*
 * Offers exactly one built-in sample Postgres database. BeginSearchingForSampleDatabases raises
 * OnSampleDatabasesLoaded at once on the calling thread, and nothing happens when no handler is
 * attached. SampleDatabases returns a new one-item list holding the same model object each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLPro.Core.Business;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresSampleHelper : ISQLProSampleHelper
    {
        private readonly SQLProSampleDatabaseModel sampleDatabaseModel = new PostgresSampleDatabaseModel(
                "Booktown", "sample-postgres.example", 5432,
                "sample-readonly", "<SAMPLE_DB_PASSWORD>", "booktown");

        public event Action<List<SQLProSampleDatabaseModel>> OnSampleDatabasesLoaded;

        public void BeginSearchingForSampleDatabases()
        {
            OnSampleDatabasesLoaded?.Invoke(new SQLProSampleDatabaseModel[] { sampleDatabaseModel }.ToList());
        }

        public List<SQLProSampleDatabaseModel> SampleDatabases
        {
            get
            {
                return new SQLProSampleDatabaseModel[] { sampleDatabaseModel }.ToList();
            }
        }
    }
}
