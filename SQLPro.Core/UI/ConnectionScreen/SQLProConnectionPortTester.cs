using Jalsanix.Core;
using Jalsanix.Core.Business;
using SQLPro.Core.Business;
using SQLPro.Core.Chilkat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static SQLPro.Core.UI.ConnectionScreen.SQLProConnectionPortTester;

namespace SQLPro.Core.UI.ConnectionScreen
{
    public class SQLProConnectionPortTester
    {
        /// <summary>
        /// Quick static count so we can see how many rows have been updated.
        /// </summary>
        private static uint changedCount;

        public delegate void RecentConnectionChanged(SQLProConnectionModel recentConnection, string ipAddres, bool success, uint port, string errorMessage);
        public event RecentConnectionChanged OnRecentConnectionChanged;

        /// <summary>
        /// Only allow a single thread access to wrtie to this lookup.
        /// </summary>
        private Semaphore checkerSemaphore = new Semaphore(1, 1);

        private CancellationTokenSource cts = new CancellationTokenSource();

        private object portTestDispatchLock = new object();

        /// <summary>
        /// This lockup holds a collection of our status. Each entry in here fires off a
        /// thread to check the connection.
        /// </summary>
        private Dictionary<string, SQLProConnectionModel> busyLookup = new Dictionary<string, SQLProConnectionModel>();

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public SQLProConnectionPortTester()
        {
        }

        /// <summary>
        /// Cancel our test.
        /// </summary>
        public void Cancel()
        {
            cts.Cancel();
        }

        /// <summary>
        /// This function should be checked before canceling to ensure no remaining threads.
        /// </summary>
        /// <returns></returns>
        public bool Busy()
        {
            if (cts.IsCancellationRequested)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Self explanatory. Dispatch a request to grab each of the recent connections and test them.
        /// </summary>
        public void AddConnections(IEnumerable<SQLProConnectionModel> recentConnections)
        {
            // Add all our recent connections to the port tester ui update
            HSLogHelper.LogInfo(string.Format("Want to add {0} entriest for port testing.", recentConnections.Count().ToString()));

            // Only 1 thread can add threads at a time
            Task.Factory.StartNew(() =>
            {
                lock (portTestDispatchLock)
                {
                    // Grand total added counter
                    uint totalAdded = 0;

                    // Grab our recent connections which need to be checked.
                    foreach (var recentConnection in recentConnections)
                    {
                        // Break and exit if we have been cancelled.
                        if (cts.IsCancellationRequested) break;

                        // Stick with this host and this port because we are testing the real server.
                        string targethost = recentConnection.ServerHost;
                        uint managedPort = recentConnection.DetectedPort;

                        // Host names may specify a port, as in host:port
                        string[] targetHostSplit = targethost.Split(':');
                        if (targetHostSplit.Count() == 2)
                        {
                            if (managedPort == 0)
                                uint.TryParse(targetHostSplit.Last(), out managedPort);
                        }

                        // What should our lookupkey be? This lets us know if the connection has already been dispatched.
                        string lookupKey = recentConnection.ConnectionId;

                        // Only 1 writer at a time
                        checkerSemaphore.WaitOne();

                        // If we are already busy - then skip this one.
                        if (busyLookup.ContainsKey(lookupKey))
                        {
                            checkerSemaphore.Release();
                            continue;
                        }

                        // Add ourselves to the lookup.
                        busyLookup[lookupKey] = recentConnection;
                        recentConnection.PingState = SQLProConnectionModelPingState.SQLProConnectionModelPingStatePinging;

                        // Release this lock
                        checkerSemaphore.Release();

                        // Spawn a long running task
                        Task.Factory.StartNew(() =>
                        {
                            // Turn on spinner icon
                            HSNetworkActivityHelper.SetNetworkActivityIndicatorVisible(true);

                            HSLogHelper.LogInfoFormat("Start port test ({0})", recentConnection.GetHashCode());

                            // Check the connection to see if it is a valid host/server we can connect to.
                            CheckRecentConnection(recentConnection);

                            // Remove ourselves from the lookup
                            checkerSemaphore.WaitOne();
                            busyLookup.Remove(lookupKey);
                            checkerSemaphore.Release();

                            HSLogHelper.LogInfoFormat("Finished port test ({0} [{1}]) [{2}]. {3}.", recentConnection.GetHashCode(),
                                recentConnection.ServerHost,
                                recentConnection.IpAddress == null ? "<no ip>" : recentConnection.IpAddress,
                                recentConnection.PingError == null ? "<no error>" : recentConnection.PingError);

                            // Turn off spinner icon
                            HSNetworkActivityHelper.SetNetworkActivityIndicatorVisible(false);

                        }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);

                        totalAdded++;
                    }

                    HSLogHelper.LogInfoFormat("Added {0} entries for port testing.", totalAdded.ToString());
                }

            });
        }

        /// <summary>
        /// Test the port of a recent connection and notify the listener with the result.
        /// </summary>
        /// <param name="recentConnection"></param>
        private void CheckRecentConnection(SQLProConnectionModel recentConnection)
        {
            // Ensure we don't have :port
            string targetServer = recentConnection.ServerHost;
            uint portToCheck = recentConnection.UserSpecifiedPort;

            if (recentConnection.SSHTunnelModel != null)
            {
                targetServer = recentConnection.SSHTunnelModel.SSHHostName;
                portToCheck = (uint)recentConnection.SSHTunnelModel.SSHPort;

                // Note - We should alwyas get a port, but just to be sure.
                if (portToCheck == 0)
                    portToCheck = 22;
            }
            // Process server and port.
            else
            {
                ProcessServerAndPortForRecentConnection(ref targetServer, ref portToCheck, recentConnection);
            }

            string errorMessage = null;
            string ipAddress = null;

            // Create our port tester instance and test the connection      
            HSPortTester portTester = new HSPortTester(targetServer, portToCheck);
            bool success = portTester.TestConnection(ref ipAddress, ref errorMessage);

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                changedCount++;

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // ODBC will often throw garbage back out at us so log regardless                        
                    HSLogHelper.LogInfoFormat("HSPortTester failed to testConnection with host: {0} (port {1}) Error: {2}.", targetServer, portTester.Port, errorMessage ?? string.Empty);
                }

                // Once cancelled, we no longer report results
                if (cts.IsCancellationRequested) return;

                // Let whoever is listening know the result
                if (OnRecentConnectionChanged == null)
                    throw new ArgumentNullException("OnRecentConnectionChanged");

                OnRecentConnectionChanged(recentConnection, ipAddress, success, portToCheck, errorMessage);
            }));
        }

        /// <summary>
        /// Check our host to see if it is in the format of host:port. If so - split it and use it.
        /// </summary>
        /// <param name="outHost"></param>
        /// <param name="outPort"></param>
        /// <param name="recentConnection"></param>
        private void ProcessServerAndPortForRecentConnection(ref string outHost, ref uint outPort, SQLProConnectionModel recentConnection)
        {
            // Host names may specify a port, as in host:port
            string[] targetHostSplit = outHost.Split(':');
            if (targetHostSplit.Count() == 2)
            {
                // Get the host
                outHost = targetHostSplit.FirstOrDefault();

                // Use the port from the host only if we have none yet.
                if (outPort == 0)
                    uint.TryParse(targetHostSplit.LastOrDefault(), out outPort);
            }

            string targethost = outHost;
            recentConnection.dbc.GetHostAndPortForServer(ref outHost, ref outPort, targethost, recentConnection.UserSpecifiedPort);

            // If we have a user specified port, use it.
            if (recentConnection.UserSpecifiedPort != 0)
            {
                outPort = recentConnection.UserSpecifiedPort;
            }
        }
    }
}
