/*
 * Keeps the saved list of SQL Server connections in MSSQLConnections.json under BasePath. Each
 * change reloads the whole file through DBCs, edits the loaded list, and writes the whole list
 * back through SaveDBCs. On the way it converts between MSSQLConnectionDetails on disk and
 * MSSQLDatabaseConnectionDetails in memory. The connectionsFileUnreadable flag is reset on each
 * load and records that the file existed but could not be read.
 */
using Jalsanix.Core;
using SQLPro.Core.Business;
using SQLPro.Core.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLRecentConnectionHelper : SQLProRecentConnectionHelper
    {
        protected sealed override string ConnectionsFilename
        {
            get
            {
                return "MSSQLConnections.json";
            }
        }

        public sealed override IEnumerable<SQLProDBC> DBCs()
        {
            string path = BasePath;

            // Obtain the default base path.
            path = Path.Combine(path, ConnectionsFilename);
            connectionsFileUnreadable = false;
            // A missing file gives an empty list with the flag cleared. A read or parse failure is
            // logged and also gives an empty list, but with the flag set.
            if (File.Exists(path))
            {
                try
                {
                    return MSSQLConnectionDetails.ToDBCs(LoadConnectionFromFile<MSSQLConnectionDetails>(path));
                }
                catch (System.Exception ex)
                {
                    HSLogHelper.LogError("MSSQLRecentConnectionHelper failed to load connections from file.", ex);
                    connectionsFileUnreadable = true;
                }
            }

            return new SQLProDBC[0];
        }

        public sealed override void AddNewDBC(SQLProDBC dbc)
        {
            // Let us ensure a new connection id is created.
            dbc.ConnectionId = System.Guid.NewGuid().ToString();

            List<MSSQLDatabaseConnectionDetails> dbcs = DBCs().Cast<MSSQLDatabaseConnectionDetails>().ToList();
            // Returning here stops a file that exists but could not be read from being replaced by
            // a list holding only the new connection.
            if (connectionsFileUnreadable)
            {
                return;
            }
            dbcs.Add(dbc as MSSQLDatabaseConnectionDetails);

             SaveDBCs(MSSQLConnectionDetails.FromDBCs(dbcs), ConnectionsFilename);
        }

        public sealed override void UpdateDBC(SQLProDBC dbc)
        {
            MSSQLDatabaseConnectionDetails mssqlDBC = (MSSQLDatabaseConnectionDetails)dbc;

            // The objects enumerated here are the ones held in the list that DBCs returned, so the
            // CopyFrom below is seen when FromDBCs enumerates the same sequence again.
            IEnumerable<MSSQLDatabaseConnectionDetails> dbcs = DBCs().Cast<MSSQLDatabaseConnectionDetails>();

            bool saveDBCs = false;

            foreach (MSSQLDatabaseConnectionDetails existingDBC in dbcs)
            {
                if (dbc.ConnectionId.Equals(existingDBC.ConnectionId))
                {
                    existingDBC.CopyFrom(dbc);
                    existingDBC.AuthenticationType = mssqlDBC.AuthenticationType;
                    saveDBCs = true;
                    break;
                }
            }

            // Nothing is written when no saved connection has the id, which includes an unreadable
            // file giving an empty list.
            if (saveDBCs)
            {
                SaveDBCs(MSSQLConnectionDetails.FromDBCs(dbcs), ConnectionsFilename);
            }
        }

        public sealed override void RemoveDBCByID(string connectionId)
        {
            List<MSSQLDatabaseConnectionDetails> dbcs = DBCs().Cast<MSSQLDatabaseConnectionDetails>().ToList();

            // Only the first entry with the id is removed, and the file is rewritten only when one
            // is found.
            MSSQLDatabaseConnectionDetails dbc = dbcs.Where(existingDBC => existingDBC.ConnectionId.Equals(connectionId)).FirstOrDefault();
            if (null != dbc)
            {
                dbcs.Remove(dbc);
                SaveDBCs(MSSQLConnectionDetails.FromDBCs(dbcs), ConnectionsFilename);
            }
        }
    }
}
