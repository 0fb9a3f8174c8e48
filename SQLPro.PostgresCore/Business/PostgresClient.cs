/*
 * Connects to a Postgres server through Npgsql, optionally over an SSH tunnel, runs SQL text and
 * turns the results into the shared result-set types that the rest of the app reads. Connect must
 * succeed first, because it stores the open connection that ExecuteQuery, ExecuteNonQuery and the
 * version lookup use. On the first successful connect for a details object, Connect asks the
 * server for its version and announces it through a static event that connection-detail objects
 * listen to. ExecuteQueryDetails runs a batch of split queries one after another through
 * ExecuteQuery and passes rows and messages to a shared helper as they arrive. Dispose closes the
 * database connection and then the tunnel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jalsanix.Core;
using Jalsanix.Core.Models;
using Npgsql;
using SQLPro.Core.Business;
using SQLPro.Core.Chilkat;

namespace SQLPro.PostgresCore.Business
{
    public sealed class PostgresClient : SQLProDatabaseClient, IDisposable
    {
        private const int DefaultPostgresPort = 5432;
        /// <summary>
        /// Static, so one subscription serves every client. Handlers receive the connection id and
        /// must filter on it themselves.
        /// </summary>
        public static event VersionLoadedDelegate VersionLoadedEvent;
        private NpgsqlConnection connection;
        /// <summary>
        /// Captures the first dotted number in the version() text. For example, "PostgreSQL 9.6.3
        /// on x86_64..." gives "9.6.3".
        /// </summary>
        private static readonly Regex postgresVersionRegularExpression = new Regex(@"(\d+(\.\d+)+)");
        /// <summary>
        /// Set only when the connection details carry an SSH model, and kept so that Dispose can
        /// close it.
        /// </summary>
        private HSChilkatSSHTunnelHelper sshTunnel;
        private bool hasBeenCancelled;

        public sealed override bool HasBeenCancelled => hasBeenCancelled;

        public PostgresClient(PostgresDatabaseConnectionDetails dbc)
            : base(dbc)
        {
        }

        public override bool Connect(ref string errorMessage, HSChilkatSSHTunnelHelperDelegate sshDelegate = null)
        {
            // The tunnel must be up before the database connection is made, because the connection
            // is then pointed at the tunnel's local end.
            if (DatabaseConnectionDetails.SSHTunnelModel != null)
            {
                sshTunnel = InitializeSSH(sshDelegate, ref errorMessage);

                // A missing tunnel or any error text aborts the connect, and errorMessage carries
                // the reason back to the caller.
                if (sshTunnel == null || !string.IsNullOrEmpty(errorMessage)) return false;

            }

            uint port = DatabaseConnectionDetails.Port;
            // Zero means no port was entered, so the standard Postgres port 5432 is used.
            if (port == 0)
            {
                port = DefaultPostgresPort;
            }
            uint localPortToUse = port;

            string host = DatabaseConnectionDetails.Host;
            // The match ignores case, so "LOCALHOST" is also replaced by the IPv4 loopback
            // address.
            if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                host = "127.0.0.1";
            }

            if (sshTunnel != null)
            {
                localPortToUse = (uint)sshTunnel.LocalPort;
                host = "127.0.0.1";
            }

            // A null username or password becomes an empty string.
            var connectionString = new NpgsqlConnectionStringBuilder()
            {
                Host = host,
                Port = (int)localPortToUse,
                Username = DatabaseConnectionDetails.Username ?? string.Empty,
                Password = DatabaseConnectionDetails.Password ?? string.Empty
            };

            // With no database name, the Database key is left out of the connection string.
            if (!string.IsNullOrEmpty(DatabaseConnectionDetails.Database))
            {
                connectionString.Database = DatabaseConnectionDetails.Database;
            }

            try
            {
                connection = new NpgsqlConnection(connectionString.ConnectionString);
                connection.Open();
            }
            catch (Exception ex)
            {
                // Failure is reported through the return value and errorMessage rather than
                // thrown.
                HSLogHelper.LogWarning("PostgresClient failed to connect.", ex);
                errorMessage = ex.Message;
                return false;
            }


            // Load the version, if we havent previously
            var postgresDBC = DatabaseConnectionDetails as PostgresDatabaseConnectionDetails;
            // The version is fetched only once per connection-details object. Later connects reuse
            // the stored value, including the failure text.
            if (string.IsNullOrEmpty(postgresDBC.PostgresServerVersion))
            {
                try
                {
                    var isRedshift = false;
                    // This query runs over the connection just opened, so it must come after Open.
                    postgresDBC.PostgresServerVersion = LoadServerVersion(ref isRedshift);

                    // The event carries the connection id, so every details object with that id,
                    // clones included, picks up the version and the Redshift flag.
                    if (VersionLoadedEvent != null)
                        VersionLoadedEvent.Invoke(postgresDBC.ConnectionId, postgresDBC.PostgresServerVersion, isRedshift);
                }
                catch (Exception vEx)
                {
                    // A failed lookup stores fixed text instead of leaving the version empty, so
                    // later connects do not retry. The connect itself still returns true.
                    postgresDBC.PostgresServerVersion = "Failed to load version";
                    HSLogHelper.LogError("Failed to load version.", vEx);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the row of SELECT version(), flags Redshift when that word appears in the text,
        /// and cuts the text down to its dotted version number.
        /// </summary>
        public string LoadServerVersion(ref bool isRedshift)
        {
            string errorMessage = string.Empty;
            string version = string.Empty;
            var versionQuery = ExecuteQuery("SELECT version()", ref errorMessage);
            // If the query failed, ExecuteQuery returns an empty result set, so the loop does not
            // run and the version stays empty.
            while (versionQuery.Next(ref errorMessage))
            {
                version = versionQuery.StringForColumnIndex(0);
            }

            // A NULL column comes back as null from StringForColumnIndex.
            if (version == null)
            {
                version = string.Empty;
            }

            // Checked on the full text, before it is cut down to the number.
            isRedshift = version.Contains("Redshift");

            if (!string.IsNullOrEmpty(version))
            {
                var versionMatch = postgresVersionRegularExpression.Match(version);

                if (versionMatch.Groups.Count >= 2)
                {
                    version = versionMatch.Groups[1].Value;
                }
            }

            return version;
        }

        /// <summary>
        /// Runs the query text stored under the Postgres_ListDatabases title and keeps each name
        /// that is not empty.
        /// </summary>
        public override List<SQLProDatabaseEntry> ListDatabases(ref string errorMessage)
        {
            var recordsList = new List<SQLProDatabaseEntry>();
            var listQuery = DatabaseConnectionDetails.QueryLoader.QueryByTitle("Postgres_ListDatabases");
            DatabaseResultSet databasesResultSet = ExecuteQuery(listQuery, ref errorMessage);
            while (databasesResultSet.Next(ref errorMessage))
            {
                var databaseName = "";
                // Reads the datname column when the result has one and otherwise the first column,
                // so either shape of query result works.
                if (databasesResultSet.ColumnNames.Contains("datname"))
                {
                    databaseName = databasesResultSet.StringForColumn("datname");
                }
                else
                {
                    databaseName = databasesResultSet.StringForColumnIndex(0);
                }

                if (databaseName.Length > 0)
                {
                    SQLProDatabaseEntry thisEntry = new SQLProDatabaseEntry();
                    thisEntry.DatabaseName = databaseName;
                    thisEntry.UserHasPermission = true; // We only return the databases users have access to.
                    recordsList.Add(thisEntry);
                }
            }

            return recordsList;
        }

        /// <summary>
        /// Every failure returns an empty result set instead of null, so callers can always
        /// iterate. They learn of the error only through errorMessage.
        /// </summary>
        public sealed override DatabaseResultSet ExecuteQuery(string queryToExecute, ref string errorMessage)
        {
            if (connection == null)
            {
                HSLogHelper.LogInfo("Postgres connection is closed. Not executing query.");
                errorMessage = "Not connected to the server.";
                return new SQLProEmptyResultSet();
            }

            // The reader stays open inside the returned result set. The caller must dispose of it
            // or read it to the end before running the next command on this connection.
            var command = connection.CreateCommand();
            command.CommandText = queryToExecute;

            // We will always get data back as a string. No need to step thru all the objects 
            // to figure out what the type should be.
            command.AllResultTypesAreUnknown = true;

            try
            {
                var reader = command.ExecuteReader();
                return new PostgresClientResultSet(reader);
            }
            catch (Exception ex)
            {
                HSLogHelper.LogError("Error running query.", ex);
                errorMessage = ex.Message;
                return new SQLProEmptyResultSet();
            }
        }

        /// <summary>
        /// Runs each non-blank query in order and stops after the first one that leaves an error.
        /// Each result set is published to the helper before its query executes, so it can be shown
        /// while rows arrive. Returns true even when a query failed; the error is in errorMessage
        /// and in that result set's Messages.
        /// </summary>
        public sealed override bool ExecuteQueryDetails(IEnumerable<HSQueryDetails> queryDetailsList, 
            ref HSDatabaseResultSetHelper resultSetHelper, SQLProDatabaseClient.DidProcessQueryBlock didProcessQueryBlock, ref string errorMessage)
        {
            var resultSets = new List<HSDatabaseResultSet>();

            foreach (var thisQueryDetails in queryDetailsList)
            {
                var thisQuery = thisQueryDetails.TargetQuery;
                // A query of only whitespace gets no result set at all.
                if (thisQuery.Trim().Length == 0) continue;

                var thisResultSet = new HSDatabaseResultSet();
                thisResultSet.ExecutedQuery = thisQuery;
                thisResultSet.CalculatedLineNumber = thisQueryDetails.LineNumberOffset;
                thisResultSet.QueryTextRange = thisQueryDetails.QueryRange;

                // This is done under the helper's own lock. The whole growing list is passed each
                // time, not just the new entry.
                lock (resultSetHelper)
                {
                    resultSets.Add(thisResultSet);
                    resultSetHelper.SetResultSets(resultSets);
                }

                // If errorMessage already holds an error when the method is called, the loop stops
                // here. The first result set is then added but is never run or marked Finished.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    HSLogHelper.LogInfoFormat("Stopping with error: ({0}).", errorMessage);
                    break;
                }

                // Execute the query
                using (var rs = ExecuteQuery(thisQuery, ref errorMessage))
                {
                    // ExecuteQuery reports failure only through errorMessage, so that is checked
                    // instead of the result set.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        HSLogHelper.LogInfo(string.Format("Error ({0}) running query: {1}", errorMessage, thisQuery));
                        thisResultSet.Messages = (new string[1] { errorMessage }).ToList();
                    }
                    else
                    {
                        var rows = new List<HSDatabaseResultSetRow>();
                        thisResultSet.Rows = new List<HSDatabaseResultSetRow>();
                        thisResultSet.ColumnNames = rs.ColumnNames.ToList();
                        thisResultSet.ColumnTypes = rs.ColumnTypes.ToList<object>();

                        ulong rowNumber = 0;
                        while (rs.Next(ref errorMessage))
                        {
                            // Rows are handed over in batches so that totals update during long
                            // reads. The flush happens before the current row is added: for 250
                            // rows, the helper gets 99 rows at row 100, 100 rows at row 200, and
                            // the last 51 after the loop.
                            if (++rowNumber % 100 == 0)
                            {
                                thisResultSet.AddRows(rows);
                                resultSetHelper.IncrementTotalResultCountBy((uint)rows.Count);
                                rows.Clear();
                            }

                            uint columnCount = rs.ColumnCount;

                            // A row is built only when the reader reports columns.
                            if (0 < columnCount)
                            {
                                HSDatabaseResultSetRow rowToAdd = new HSDatabaseResultSetRow();
                                for (uint columnIndex = 0; columnIndex < columnCount; columnIndex++)
                                {
                                    object columnObj = rs.ObjectForColumnIndex(columnIndex);
                                    rowToAdd.Add(columnObj);
                                }

                                rows.Add(rowToAdd);
                            }
                        }

                        // Flushes the rows left over after the last full batch.
                        if (rows.Count != 0)
                        {
                            thisResultSet.AddRows(rows);
                            resultSetHelper.IncrementTotalResultCountBy((uint)rows.Count);
                            rows.Clear();
                        }

                        thisResultSet.NumberOfRowsAffected = rs.numberOfAffectedRows;

                        // If no messages - set a message row.
                        if ((thisResultSet.Messages == null || thisResultSet.Messages.Count == 0))
                        {
                            string finalMessage = "Command completed successfully.";
                            if (thisResultSet.ColumnNames != null && thisResultSet.ColumnNames.Count > 0)
                            {
                                finalMessage += string.Format(" ({0} result{1}).", thisResultSet.Rows.Count.ToString(), (1 == thisResultSet.Rows.Count ? "" : "s"));
                            }
                            else
                            {
                                finalMessage += string.Format(" ({0} rows affected).", thisResultSet.NumberOfRowsAffected.ToString());
                            }

                            thisResultSet.Messages = (new string[1] { finalMessage }).ToList();
                        }
                    }

                    if (thisResultSet.Messages != null && thisResultSet.Messages.Count > 0)
                    {
                        resultSetHelper.IncrementTotalMessagesCountBy((uint)thisResultSet.Messages.Count);
                    }

                    // Marks the entry complete only after its rows and messages are in place.
                    thisResultSet.Finished = true;

                    // An error from this query ends the batch, including one raised while reading
                    // rows.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when at least one row was affected. A statement that succeeds but
        /// changes no rows also returns false, with errorMessage left as it was.
        /// </summary>
        public sealed override bool ExecuteNonQuery(string queryToExecute, ref string errorMessage)
        {
            try
            {
                var command = connection.CreateCommand();
                command.CommandText = queryToExecute;
                return command.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                HSLogHelper.LogError("Error running query.", ex);
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Locks on the client itself, as IsConnected does, so the field is not read while it is
        /// being cleared. A second call finds null and does nothing.
        /// </summary>
        public sealed override void Disconnect()
        {
            lock (this)
            {
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
        }

        public sealed override bool IsConnected()
        {
            lock (this)
            {
                // Reports only whether a connection object is held; it does not contact the
                // server.
                return connection != null;
            }
        }

        /// <summary>
        /// The database connection is closed before the tunnel it may run through.
        /// </summary>
        void IDisposable.Dispose()
        {
            Disconnect();

            if (sshTunnel != null)
            {
                sshTunnel.Disconnect();
                sshTunnel = null;
            }
        }

        /// <summary>
        /// The signature of VersionLoadedEvent: the connection id the version belongs to, the
        /// shortened version text, and whether the server is Redshift.
        /// </summary>
        public delegate void VersionLoadedDelegate(string connectionId, string version, bool isRedshift);
    }
}
