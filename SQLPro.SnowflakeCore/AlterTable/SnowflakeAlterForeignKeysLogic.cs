/*
 * Reads the foreign keys of one table into models for the table designer. LoadForeignKeys picks
 * the database from the table path given at construction and runs on a pooled connection. It first
 * checks through DoesTableSupportForeignKeys that the table's storage engine allows foreign keys,
 * then runs the stored List_ForeignKeysForTable query and folds its rows, one per key column, into
 * one model per constraint name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalsanix.Core;

using System.Windows;
using SQLPro.Core.Business;
using SQLPro.Core.Models;

namespace SQLPro.SnowflakeCore.AlterTable
{
  public class SnowflakeAlterForeignKeysLogic
  {
    // Identifies this plugin.
    public const string SQLProForeignKeyAlterDomain = "com.jalsanix.sqlpro.tabledesigner.foreignkey";

    public const int SQLProForeignKeyNotSupportedInTable = 10000;

    public static string CreationQueryForForeignKey(SnowflakeForeignKeyModel foreignKeyModel, IList<string> tablePath)
    {
      return null;
    }

    private IList<string> TablePath { get; set; }

    private SQLProDBC DBC { get; set; }

    public SnowflakeAlterForeignKeysLogic(IList<string> tablePath, SQLProDBC dbc)
    {
      TablePath = tablePath;
      DBC = dbc;
    }

    /// <summary>
    /// Returns true only if a row of the engine lookup names InnoDB, compared without case; no
    /// rows, or only other engines, give false. Errors from the query or row reads come back
    /// through errorMessage.
    /// </summary>
    private bool DoesTableSupportForeignKeys(ref string errorMessage, SQLProDatabaseClient client)
    {
      var tableName = TablePath.Last();

      // The table name is spliced into the text with each single quote doubled, so O'Brien becomes
      // O''Brien inside the literal.
      var query = "SELECT ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{TABLE_NAME}'";

      // Replace the table name.
      query = query.Replace("{TABLE_NAME}", (tableName ?? String.Empty).Replace("'", "''"));

      bool supportsForeignKeys = false;

      var resultSet = client.ExecuteQuery(query, ref errorMessage);
      while (resultSet.Next(ref errorMessage))
      {
        // The storage engine
        var engine = resultSet.StringForColumnIndex(0);

        if ("InnoDB".Equals(engine, StringComparison.OrdinalIgnoreCase))
        {
          supportsForeignKeys = true;
        }
      } // End of while ...

      return supportsForeignKeys;
    }

    /// <summary>
    /// Returns one model per constraint, in the unspecified order of the dictionary's values; an
    /// unsupported engine or no matching rows give an empty list.
    /// </summary>
    public IList<SnowflakeForeignKeyModel> LoadForeignKeys(ref string error, SQLProDBC dbc)
    {
      // Key will be its name
      IDictionary<string, SnowflakeForeignKeyModel> results = new Dictionary<string, SnowflakeForeignKeyModel>();

      var tableName = TablePath.Last();
      var databaseName = dbc.Database;

      // Go to the database where the table resides...
      if (2 == TablePath.Count())
      {
        databaseName = TablePath.First();
      }

      // A clone is pointed at that database so the caller's connection details stay unchanged.
      var queryDBC = dbc.Clone();
      queryDBC.Database = databaseName;

      SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
      {
        results = new Dictionary<string, SnowflakeForeignKeyModel>();

        if (!DoesTableSupportForeignKeys(ref errorMessage, client))
        {
          return;
        }

        var query = dbc.QueryLoader.QueryByTitle("List_ForeignKeysForTable");

        // Replace the table name.
        query = query.Replace("{TABLE_NAME}", (tableName ?? String.Empty).Replace("'", "''"));

        var resultSet = client.ExecuteQuery(query, ref errorMessage);
        while (resultSet.Next(ref errorMessage))
        {
          // The actual constraint name
          var constraintName = resultSet.StringForColumn("CONSTRAINT_NAME");

          SnowflakeForeignKeyModel foreignKeyModel = null;

          // A key over columns a and b returns two rows and yields one model with two mappings;
          // name, tables and rules are taken from the first row only.
          if (results.ContainsKey(constraintName))
          {
            foreignKeyModel = results[constraintName];
          }

          if (foreignKeyModel == null)
          {
            foreignKeyModel = new SnowflakeForeignKeyModel();
            results[constraintName] = foreignKeyModel;

            foreignKeyModel.KeyName = resultSet.StringForColumn("CONSTRAINT_NAME");
            foreignKeyModel.LocalTable = new List<string>() { tableName };
            foreignKeyModel.TargetTable = new List<string>() { resultSet.StringForColumn("REFERENCED_TABLE_NAME") };
            foreignKeyModel.OnUpdate = resultSet.StringForColumn("UPDATE_RULE");
            foreignKeyModel.OnDelete = resultSet.StringForColumn("DELETE_RULE");
          }

          // Now add the column mapping...
          var columnMap = new SnowflakeForeignKeyColumnMapModel();

          // It wants the local column here... So will need to select that.
          columnMap.LocalColumn = resultSet.StringForColumn("COLUMN_NAME");
          columnMap.TargetColumn = resultSet.StringForColumn("REFERENCED_COLUMN_NAME");

          List<SnowflakeForeignKeyColumnMapModel> columnMapping;

          if (foreignKeyModel.ColumnMapping == null)
          {
            columnMapping = new List<SnowflakeForeignKeyColumnMapModel>();
          }
          else
          {
            // Existing pairs are cloned into a new list, the new pair appended and the list
            // assigned back, so a list handed out earlier is not changed.
            columnMapping = foreignKeyModel.ColumnMapping.Select(item => item.Clone()).ToList();
          }

          columnMapping.Add(columnMap);
          foreignKeyModel.ColumnMapping = columnMapping;
        } // End of while ...
      },
      queryDBC, ref error, true, false);

      return results.Values.ToList();
    }
  }
}
