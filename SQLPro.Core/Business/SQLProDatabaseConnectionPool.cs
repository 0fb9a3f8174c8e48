/*
 * Keeps a process-wide pool of connected database clients, keyed by each connection's
 * ConnectionDescription and guarded by a lock on the shared dictionary. ExecuteQuery takes the
 * longest-idle usable pooled client or connects a new one, runs the caller's block on it, then
 * either disconnects it or hands it to ReleaseConnection. ReleaseConnection appends the client to
 * the pool on a background task. ReleaseAllConnections disconnects every pooled client in parallel
 * and empties the pool. A pooled client is reused only if it still reports connected and was
 * released at most five minutes earlier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalsanix.Core;
using Jalsanix.Core.Business;

namespace SQLPro.Core.Business
{
    public class SQLProDatabaseConnectionPool
    {
        /// <summary>
        /// Same shape as SQLProDatabaseClient.ExecuteQueryBlock; ExecuteQuery wraps it in a lambda
        /// of the client's delegate type so it can go through PerformQueryBlock.
        /// </summary>
        public delegate void ExecuteQueryBlock(SQLProDatabaseClient client, ref string errorMessage);
        class SQLProConnectionEntry
        {
            public SQLProDatabaseClient Client { get; set; }
            /// <summary>
            /// Local time of release, stamped by ReleaseConnection and compared with DateTime.Now
            /// against the five-minute limit.
            /// </summary>
            public DateTime LastUsed { get; set; }
        }

        /// <summary>
        /// Counts the clients created by ExecuteQuery; it is read only by the log message.
        /// </summary>
        private static uint totalConnections = 0;
        /// <summary>
        /// Maps a ConnectionDescription to its idle clients, oldest released first; every read and
        /// write happens under a lock on this dictionary.
        /// </summary>
        private static Dictionary<string, List<SQLProConnectionEntry>> connectionDetailsDictionary;

        static SQLProDatabaseConnectionPool()
        {
            connectionDetailsDictionary = new Dictionary<string, List<SQLProConnectionEntry>>();
        }

        /// <summary>
        /// Runs the block on a client of the connection: a pooled one for the same connection when
        /// allowPooled is set and one is free, else a new one. Returns true when no error was set.
        /// </summary>
        public static bool ExecuteQuery(ExecuteQueryBlock executeQueryBlock, SQLProDBC connectionDetails, ref string error, bool allowPooled = true, bool isUserQuery = false)
        {
            if (null == connectionDetails)
                throw new ArgumentException("connectionsDetails cannot be null.", "connectionsDetails");

            // Get connection details as a string representation
            string connectionDescription = connectionDetails.ConnectionDescription;

            // error starts empty, so a run that sets nothing returns true.
            error = string.Empty;
            int threadId = Thread.CurrentThread.ManagedThreadId;

            SQLProDatabaseClient client = null;

            // Look for a pooled connection on a long running thread
            if (allowPooled)
            {
                // The lookup runs on a long-running task, and Wait blocks the caller until it
                // ends, so the lambda has set client before the code below reads it.
                Task.Factory.StartNew(() => 
                {
                    lock (connectionDetailsDictionary)
                    {
                        HSLogHelper.LogInfoFormat("Looking for connection in pool. ({0}).", connectionDetails);

                        List<SQLProConnectionEntry> pooledConnectionEntries;
                        // First, we need to check whether we already have an element with that name
                        if (connectionDetailsDictionary.ContainsKey(connectionDescription))
                            pooledConnectionEntries = connectionDetailsDictionary[connectionDescription];
                        else
                        {
                            pooledConnectionEntries = new List<SQLProConnectionEntry>();
                            // The list is created here so that ReleaseConnection, which reads it
                            // with the indexer, later finds the key for this description.
                            connectionDetailsDictionary[connectionDescription] = pooledConnectionEntries;
                        }

                        // Loop until we find a pooled client
                        while (null == client && 0 != pooledConnectionEntries.Count)
                        {
                            var pooledConnectionEntry = pooledConnectionEntries.First();
                            pooledConnectionEntries.RemoveAt(0);

                            // Set our client to the client pool
                            client = pooledConnectionEntry.Client;
                            var lastUsed = pooledConnectionEntry.LastUsed;

                            // If the client is not connected .. just ignore it
                            if (!client.IsConnected())
                            {
                                HSLogHelper.LogInfoFormat("Found client in pool, but is disconnected. Removing. ({0}).", connectionDetails);

                                client.Disconnect();
                                client = null;
                            }
                            // If the client was last used longer 5 mins ago.. disconnect
                            else if (DateTime.Now - lastUsed > TimeSpan.FromMinutes(5))
                            {
                                HSLogHelper.LogInfoFormat("Found client in pool, but is old. Removing. ({0}).", connectionDetails);

                                client.Disconnect();
                                client = null;
                            }
                        }

                        // If we have already found the client, no need to go through the ConnectionWithDetails method.
                        if (null != client)
                        {
                            HSLogHelper.LogInfoFormat("Reusing connection from pool ({0}).", connectionDetails);
                        }
                    } // End of lock
                }, TaskCreationOptions.LongRunning).Wait();
            }

            // Reached when pooling is off or no pooled client survived the checks.
            if (null == client)
            {
                // Create a new connection
                HSLogHelper.LogInfoFormat("Creating a new ({0}) connection ({1} total) ({2}).", allowPooled ? "pooled" : "non pooled", totalConnections.ToString(), connectionDetails);
                totalConnections++;

                HSNetworkActivityHelper.SetNetworkActivityIndicatorVisible(true);
                client = ConnectionWithDetails(connectionDetails, ref error);
                HSNetworkActivityHelper.SetNetworkActivityIndicatorVisible(false);
            }

            // If we don't have any errors
            if (string.IsNullOrEmpty(error))
            {
                HSNetworkActivityHelper.SetNetworkActivityIndicatorVisible(true);

                client.PerformQueryBlock((SQLProDatabaseClient dbClient, ref string errorMessage) =>
                {
                    try
                    {
                        executeQueryBlock(dbClient, ref errorMessage);
                    }
                    catch (Exception e)
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                            errorMessage = e.Message;
                    }
                },
                    ref error);

                HSNetworkActivityHelper.SetNetworkActivityIndicatorVisible(false);
            }

            // If it is not pooled. Just disconnect
            if (!allowPooled)
                client.Disconnect();
            else
            {
                if (client.HasBeenCancelled)
                    client.Disconnect();

                // ReleaseConnection returns before its task runs, so the client may appear in the
                // pool only after this method has returned.
                ReleaseConnection(client, connectionDetails, isUserQuery);
            }

            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Intended to release a connection back into the pool
        /// </summary>
        public static void ReleaseConnection(SQLProDatabaseClient client, SQLProDBC connectionDetails, bool isUserQuery)
        {
            // A client whose description is empty is never added to the pool here.
            string connectionDescription = connectionDetails.ConnectionDescription;
            if (string.IsNullOrEmpty(connectionDescription))
                return;

            // The task is not awaited; under the lock it calls PrepareForPool and adds the entry
            // stamped with the current local time.
            Task.Factory.StartNew(() =>
            {
                lock (connectionDetailsDictionary)
                {
                    HSLogHelper.LogInfoFormat("releaseConnection({0}) to database pool.", connectionDetails);

                    if (!client.IsConnected())
                    {
                        HSLogHelper.LogInfoFormat("Connect is not connected. It will not be put in pool ({0}).", connectionDetails);
                        return;
                    }

                    client.PrepareForPool(connectionDetails, isUserQuery);
                    // The key exists only if an earlier ExecuteQuery with allowPooled set created
                    // it for this description.
                    var pooledConnectionEntries = connectionDetailsDictionary[connectionDescription];
                    pooledConnectionEntries.Add(new SQLProConnectionEntry() { Client = client, LastUsed = DateTime.Now });
                    HSLogHelper.LogInfoFormat("Pool {0} now has {1} entries.", connectionDescription, pooledConnectionEntries.Count.ToString());
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Holds the lock throughout, so ExecuteQuery lookups and ReleaseConnection tasks wait
        /// until every client is disconnected and the pool is emptied.
        /// </summary>
        public static void ReleaseAllConnections()
        {
            lock (connectionDetailsDictionary)
            {
                Stopwatch watch = Stopwatch.StartNew();
                int connectionCount = 0;
                var tasks = new List<Task>();
                foreach (var connectionList in connectionDetailsDictionary.Values)
                {
                    connectionCount += connectionList.Count;
                    foreach (var entry in connectionList)
                    {
                        // Each foreach pass has its own entry variable, so every task disconnects
                        // a different client.
                        var task = Task.Factory.StartNew(() =>
                        {
                            entry.Client.Disconnect();
                        }, TaskCreationOptions.LongRunning);

                        tasks.Add(task);
                    }
                }

                Task.WaitAll(tasks.ToArray());

                HSLogHelper.LogInfoFormat("Took {0} seconds to release {1} connections.", watch.Elapsed.Seconds.ToString(), connectionCount.ToString());
                connectionDetailsDictionary.Clear();
            }
        }
        #region Private methods

        /// <summary>
        /// Creates a client from the connection details and connects it. Connect's bool result is
        /// not checked, so the client is returned even on failure, and the failure shows only in
        /// error.
        /// </summary>
        private static SQLProDatabaseClient ConnectionWithDetails(SQLProDBC connectionDetails, ref string error)
        {
            if (null == connectionDetails)
                throw new ArgumentNullException(nameof(connectionDetails), "connectionDetails cannot be null.");

            SQLProDatabaseClient databaseClient = connectionDetails.CreateNewClient();
            databaseClient.Connect(ref error);
            return databaseClient;
        }

        #endregion
    }
}
