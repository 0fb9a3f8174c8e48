/*
 * Base for database clients: each instance holds its SQLProDBC connection details, runs
 * caller-supplied blocks against itself and can open the SSH tunnel a connection needs. Concrete
 * clients supply connecting, disconnecting, listing databases, running queries and reporting
 * cancellation through the abstract members.
 */
using System.Collections.Generic;
using Jalsanix.Core;
using SQLPro.Core.Chilkat;

namespace SQLPro.Core.Business
{
    public abstract class SQLProDatabaseClient
    {
        /// <summary>
        /// The block receives the client and reports failure by setting errorMessage.
        /// </summary>
        public delegate void ExecuteQueryBlock(SQLProDatabaseClient client, ref string errorMessage);

        public delegate void DidProcessQueryBlock();

        public SQLProDBC DatabaseConnectionDetails { get; set; }

        public SQLProDatabaseClient(SQLProDBC connectionDetails)
        {
            this.DatabaseConnectionDetails = connectionDetails;
        }

        /// <summary>
        /// Returns true only when errorMessage is null or empty after the block runs, so a message
        /// passed in and not cleared by the block still counts as a failure.
        /// </summary>
        public bool PerformQueryBlock(ExecuteQueryBlock executeQueryBlock, ref string errorMessage)
        {
            executeQueryBlock(this, ref errorMessage);

            return string.IsNullOrEmpty(errorMessage);
        }

        public void PrepareForPool(SQLProDBC dbc, bool isUserQuery)
        {

        }

        public string LastError
        {
            get
            {
                return null;
            }
        }

        public bool BeginTransaction(ref string errorMessage)
        {
            errorMessage = null;
            return false;
        }

        public bool CommitTransaction(ref string errorMessage)
        {
            errorMessage = null;
            return false;
        }

        public bool RollbackTransaction(ref string errorMessage)
        {
            errorMessage = null;
            return false;
        }

        public DatabaseResultSet ExecuteQuery(string queryToExecute, ref string errorMessage, IDictionary<string, object> queryArguments = null)
        {
            errorMessage = null;
            return null;
        }


        public bool ExecuteNonQuery(string queryToExecute, IDictionary<string, object> queryArguments, ref string errorMessage)
        {
            errorMessage = null;
            return false;
        }

        public bool CancelCurrentQuery(out string errorMessage)
        {
            errorMessage = null;
            return false;
        }

        public bool BulkInsert(IEnumerable<object> dataToInsert, IEnumerable<string> tablePath,
            IEnumerable<string> columnNames, IEnumerable<string> columnTypes, object progressBlock, ref string errorMessage)
        {
            errorMessage = null;
            return false;
        }

        public abstract List<SQLProDatabaseEntry> ListDatabases(ref string errorMessage);
        public abstract bool Connect(ref string errorMessage, HSChilkatSSHTunnelHelperDelegate sshDelegate = null);
        public abstract bool IsConnected();
        public abstract void Disconnect();
        public abstract DatabaseResultSet ExecuteQuery(string queryToExecute, ref string errorMessage);
        public abstract bool ExecuteNonQuery(string queryToExecute, ref string errorMessage);
        public abstract bool ExecuteQueryDetails(IEnumerable<HSQueryDetails> queryDetails, ref HSDatabaseResultSetHelper resultSetHelper, DidProcessQueryBlock didProcessQueryBlock, ref string errorMessage);

        /// <summary>
        /// SQLProDatabaseConnectionPool reads this after a pooled run and disconnects a cancelled
        /// client before releasing it.
        /// </summary>
        public abstract bool HasBeenCancelled { get; }

        /// <summary>
        /// Initializes our ssh tunneling if we are required
        /// </summary>
        public HSChilkatSSHTunnelHelper InitializeSSH(HSChilkatSSHTunnelHelperDelegate sshDelegate, ref string errorMessage)
        {
            // Host and port are written onto the object returned by Clone, not onto the stored
            // SSHTunnelModel; only the password may be written back further down.
            SQLProDBC connectionDetails = this.DatabaseConnectionDetails;
            HSSSHTunnelModel sshTunnelModel = connectionDetails.SSHTunnelModel.Clone();

            // Set our forward to host and port
            string host = string.Empty;
            uint port = 0;
            this.DatabaseConnectionDetails.GetHostAndPortForServer(ref host, ref port, connectionDetails.Host, connectionDetails.Port);

            sshTunnelModel.ForwardToHost = host;
            sshTunnelModel.ForwardToPort = (int)port;
            // When the port comes back as 0, the DefaultPort of the connection details is
            // forwarded instead.
            if (0 == sshTunnelModel.ForwardToPort)
            {
                sshTunnelModel.ForwardToPort = (int)connectionDetails.DefaultPort;
            }


            HSChilkatSSHTunnelHelper sshHelper = new HSChilkatSSHTunnelHelper(sshTunnelModel, sshDelegate);
            // On a failed Connect, the helper's error text is passed out and null is returned, so
            // callers must check for null before using the tunnel.
            if (false == sshHelper.Connect())
            {
                errorMessage = sshHelper.Error.ErrorMessage;

                return null;
            }

            // If our ssh password length is 0 .. but the ssh password in the tunnel object is not 0 .. save it back. This is in case we used a saved ssh password.
            if (0 == connectionDetails.SSHTunnelModel.SSHPassword.Length && 0 != sshTunnelModel.SSHPassword.Length)
                connectionDetails.SSHTunnelModel.SSHPassword = sshTunnelModel.SSHPassword;


            // Reached only after Connect succeeded, so the returned helper has a connected tunnel.
            return sshHelper;
        }
    }
}
