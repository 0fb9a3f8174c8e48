/*
 * Offers one fixed SQL Server sample database to the sample-database feature. MSSQLSampleHelper
 * holds a single MSSQLSampleDatabaseModel and hands it out both through the
 * OnSampleDatabasesLoaded event and through the SampleDatabases property.
 */
using SQLPro.Core.Business;
using System.Collections.Generic;
using System.Linq;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLSampleDatabaseModel : SQLProSampleDatabaseModel
    {
        public MSSQLSampleDatabaseModel(string alias, string host, uint port, string username, string password, string database)
            : base(alias, host, port, username, password, database)
        {
        }

        public override SQLProDBC dbc
        {
            get
            {
                // Each read builds new connection details with the fixed id MSSQLSampleConnection
                // and IsSampleDBC set.
                return new MSSQLDatabaseConnectionDetails()
                {
                    ConnectionId = "MSSQLSampleConnection",
                    Alias = Alias,
                    Host = Host,
                    Username = Username,
                    Password = Password,
                    Database = Database,
                    Port = Port,
                    IsSampleDBC = true,
                };
            }
        }
    }

    public class MSSQLSampleHelper : ISQLProSampleHelper
    {
        #region Variables
        private SQLProSampleDatabaseModel sampleDatabaseModel = 
            new MSSQLSampleDatabaseModel("SQL Server Sample DB", "sample-db.example", 1433, "sample_reader", "YOUR_SAMPLE_DB_PASSWORD", "sqlprosample");
        #endregion

        #region ISQLProSampleHelper
        public event System.Action<List<SQLProSampleDatabaseModel>> OnSampleDatabasesLoaded;

        public void BeginSearchingForSampleDatabases()
        {
            // The event fires at once on the calling thread with a one-item list; with no
            // subscribers, nothing happens.
            OnSampleDatabasesLoaded?.Invoke(new SQLProSampleDatabaseModel[] { sampleDatabaseModel }.ToList());
        }

        /// <summary>
        /// Each read returns a new list holding the same model instance.
        /// </summary>
        public List<SQLProSampleDatabaseModel> SampleDatabases { get { return new SQLProSampleDatabaseModel[] { sampleDatabaseModel }.ToList(); } }
        #endregion
    }
}
