/*
 * Persists the saved Snowflake connections as a JSON file under the helper's base path. Every
 * change reloads the full list through DBCs, edits it in memory and writes the whole list back
 * through SaveDBCs, converting between the saved and live connection types on each side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalsanix.Core;
using SQLPro.Core.Business;
using System.IO;

namespace SQLPro.SnowflakeCore.Business
{
  public class SnowflakeRecentConnectionHelper : SQLProRecentConnectionHelper
  {
    protected override sealed string ConnectionsFilename => "SnowflakeConnections.json";

    /// <summary>
    /// Load the saved connections.
    /// </summary>
    /// <returns>The recent DBCs.</returns>
    public sealed override IEnumerable<SQLProDBC> DBCs()
    {
      var path = BasePath;

      path = System.IO.Path.Combine(path, ConnectionsFilename);

      // Cleared on each load and set only when an existing file fails to load; a missing file just
      // gives an empty list.
      connectionsFileUnreadable = false;
      if (File.Exists(path))
      {
        try
        {
          return SnowflakeConnectionDetails.ToDBCs(LoadConnectionFromFile<SnowflakeConnectionDetails>(path));
        }
        catch (Exception e)
        {
          HSLogHelper.LogError("SnowflakeRecentConnectionHelper failed to load connections from file.", e);
          connectionsFileUnreadable = true;
        }
      }

      return new SQLProDBC[] { };
    }

    public sealed override void AddNewDBC(SQLProDBC dbc)
    {
      // A fresh id is assigned before saving so later updates and removals can find this entry.
      dbc.ConnectionId = Guid.NewGuid().ToString();

      var previousDBCs = DBCs().Cast<SnowflakeDatabaseConnectionDetails>().ToList();
      previousDBCs.Add(dbc as SnowflakeDatabaseConnectionDetails);
      // When the file could not be read, the list holds only the new entry, so saving is skipped
      // rather than replacing the stored connections.
      if (connectionsFileUnreadable)
      {
        return;
      }

      SaveDBCs( SnowflakeConnectionDetails.FromDBCs(previousDBCs), ConnectionsFilename);
    }

    public sealed override void UpdateDBC(SQLProDBC dbc)
    {
      var previousDBCs = DBCs().Cast<SnowflakeDatabaseConnectionDetails>().ToList();

      var found = false;

      foreach (var previous in previousDBCs)
      {
        if (dbc.ConnectionId.Equals(previous.ConnectionId))
        {
          previous.CopyFrom(dbc);
          found = true;
          break;
        }
      }

      // Nothing is written when no saved entry has the same ConnectionId.
      if (found)
      {
        SaveDBCs(SnowflakeConnectionDetails.FromDBCs(previousDBCs), ConnectionsFilename);
      }
    }

    public sealed override void RemoveDBCByID(string connectionId)
    {
      var previousDBCs = DBCs().Cast<SnowflakeDatabaseConnectionDetails>().ToList();

      var found = previousDBCs.Where(dbc => dbc.ConnectionId.Equals(connectionId)).FirstOrDefault();

      if (found != null)
      {
        previousDBCs.Remove(found);

        SaveDBCs(SnowflakeConnectionDetails.FromDBCs(previousDBCs), ConnectionsFilename);
      }
    }
  }
}
