/*
 * Pools connected SSH tunnel helpers by connection id so a connection reuses an open tunnel
 * instead of connecting again. SSHHelperFromPool returns the first helper stored for the id
 * without removing it, or builds and connects a new one and records it. RestoreHelperToPool
 * appends a helper under an id already seen. The static dictionary is shared by the whole process
 * and guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLPro.Core.Chilkat
{
    public static class SQLProSSHTunnelPool
    {
        static Dictionary<string, List<HSChilkatSSHTunnelHelper>> entriesLookup;
        static SQLProSSHTunnelPool()
        {
            entriesLookup = new Dictionary<string, List<HSChilkatSSHTunnelHelper>>();
        }

        public static HSChilkatSSHTunnelHelper SSHHelperFromPool(SQLPro.Core.Business.SQLProDBC dbc, HSChilkatSSHTunnelHelperDelegate sshDelegate, ref string errorMessage)
        {
            if (dbc == null)
                throw new System.ArgumentException("dbc cannot be null", "dbc");

            var connectionId = dbc.ConnectionId;
            if (string.IsNullOrEmpty(connectionId))
                throw new System.ArgumentException("connectionId cannot be null", "dbc");

            HSChilkatSSHTunnelHelper retVal = null;
            // The dictionary lock is released while a new helper connects, so a slow connect does
            // not hold up other connection ids.
            lock (entriesLookup)
            {
                // This host hasn't been seen before
                if (!entriesLookup.ContainsKey(connectionId))
                {
                    // Put it in the lookup for later
                    entriesLookup[connectionId] = new List<HSChilkatSSHTunnelHelper>();
                }

                retVal = entriesLookup[connectionId].FirstOrDefault();

                if (retVal != null)
                    Console.Write("Reusing");
            }

            if (retVal == null)
            {
                // errorMessage is written only when Connect fails; a failed helper is not recorded.
                retVal = CreateNewSSHHelper(dbc, sshDelegate, ref errorMessage);
                lock (entriesLookup)
                {
                    if (retVal != null)
                        entriesLookup[connectionId].Add(retVal);
                }
            }

            return retVal;
        }

        public static void RestoreHelperToPool(SQLPro.Core.Business.SQLProDBC dbc, HSChilkatSSHTunnelHelper helper)
        {
            if (dbc == null)
                throw new System.ArgumentException("dbc cannot be null", "dbc");

            var connectionId = dbc.ConnectionId;
            if (string.IsNullOrEmpty(connectionId))
                throw new System.ArgumentException("connectionId cannot be null", "dbc");


            // Helpers for an id never seen are not recorded.
            lock (entriesLookup)
            {
                // This host hasn't been seen before
                if (!entriesLookup.ContainsKey(connectionId))
                {
                    return;
                }

                entriesLookup[connectionId].Add(helper);
            }
        }


        /// <summary>
        /// Works on a clone so setting the forward target does not change the connection's own
        /// tunnel model. A resolved port of 0 falls back to DefaultPort, so with a DefaultPort of
        /// 5432 the tunnel forwards to port 5432.
        /// </summary>
        private static HSChilkatSSHTunnelHelper CreateNewSSHHelper(SQLPro.Core.Business.SQLProDBC dbc, HSChilkatSSHTunnelHelperDelegate sshDelegate, ref string errorMessage)
        {
            // Get the host/port
            var tunnelModel = dbc.SSHTunnelModel.Clone();
            string host = String.Empty;
            uint port = 0;

            dbc.GetHostAndPortForServer(ref host, ref port, dbc.Host, dbc.Port);

            tunnelModel.ForwardToHost = host;
            tunnelModel.ForwardToPort = (int)port;

            if(tunnelModel.ForwardToPort == 0)
            {
                tunnelModel.ForwardToPort = (int)dbc.DefaultPort;
            }

            var helper = new HSChilkatSSHTunnelHelper(tunnelModel, sshDelegate);
            if (!helper.Connect())
            {
                errorMessage = helper.Error.ErrorMessage;
                return null;
            }

            // No errors? Did they save the password?
            if (dbc.SSHTunnelModel.SSHPassword.Length == 0 && tunnelModel.SSHPassword.Length != 0)
                dbc.SSHTunnelModel.SSHPassword = tunnelModel.SSHPassword;

            return helper;
        }
    }
}
