/*
 * Keeps the saved Postgres connections in a JSON file under the shared base path. The whole file
 * is read on every call and rewritten after each add, update or removal. DBCs is the only read
 * path; the other methods load the list through it, change it, convert it back and save it. A file
 * that exists but cannot be read is flagged, and AddNewDBC then does not save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SQLPro.Core.Business;
using SQLPro.Core.Models;
using Jalsanix.Core;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresRecentConnectionHelper : SQLProRecentConnectionHelper
    {
        protected override sealed string ConnectionsFilename => "PostgresConnections.json";

        public override sealed IEnumerable<SQLProDBC> DBCs()
        {
            string filePath = BasePath;
            filePath = Path.Combine(filePath, ConnectionsFilename);

            // Reset on each read, so the flag reflects only the latest attempt.
            connectionsFileUnreadable = false;
            if (File.Exists(filePath))
            {
                try
                {
                    return PostgresConnectionDetails.ToDBCs(LoadConnectionFromFile<PostgresConnectionDetails>(filePath));
                }
                catch (Exception ex)
                {
                    HSLogHelper.LogError("PostgresRecentConnectionHelper failed to load connections from file.", ex);
                    connectionsFileUnreadable = true;
                }
            }

            // A missing file and an unreadable file both yield an empty list.
            return new SQLProDBC[0];
        }

        public override sealed void AddNewDBC(SQLProDBC dbc)
        {
            // The new entry always gets a fresh id, replacing any id it carried.
            dbc.ConnectionId = System.Guid.NewGuid().ToString();
            var dbcList = DBCs().Cast<PostgresDatabaseConnectionDetails>().ToList();
            dbcList.Add((dbc as PostgresDatabaseConnectionDetails));
            // Skipping the save keeps an unreadable file from being overwritten by a list that
            // holds only the new entry.
            if (connectionsFileUnreadable)
            {
                return;
            }

            SaveDBCs(PostgresConnectionDetails.FromDBCs(dbcList), ConnectionsFilename);
        }

        public override sealed void UpdateDBC(SQLProDBC dbc)
        {
            var dbcs = DBCs().Cast<PostgresDatabaseConnectionDetails>();
            bool found = false;
            // DBCs returns a list already built, so the entry changed here is the same object that
            // is saved below. Only the first matching id is updated, and nothing is saved when no
            // id matches.
            foreach (var postgresDbc in dbcs)
            {
                if (dbc.ConnectionId.Equals(postgresDbc.ConnectionId))
                {
                    postgresDbc.CopyFrom(dbc);
                    found = true;
                    break;
                }
            }

            if (found)
            {
                SaveDBCs(PostgresConnectionDetails.FromDBCs(dbcs), ConnectionsFilename);
            }
        }

        public override sealed void RemoveDBCByID(string connectionId)
        {
            var dbcList = DBCs().Cast<PostgresDatabaseConnectionDetails>().ToList();
            // Only the first entry with this id is removed, and nothing is saved when none
            // matches.
            var thisDBC = dbcList.Where(dbc => dbc.ConnectionId.Equals(connectionId)).FirstOrDefault();
            if (thisDBC != null)
            {
                dbcList.Remove(thisDBC);
                SaveDBCs(PostgresConnectionDetails.FromDBCs(dbcList), ConnectionsFilename);
            }
        }
    }
}
