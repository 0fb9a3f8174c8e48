/*
 * Converts lists between the saved connection type and the live connection type. It copies the
 * shared base fields with CopyFrom or CopyTo and then sets Role and Warehouse directly on each new
 * object.
 */
using System;
using System.Collections.Generic;
using SQLPro.Core.Business;
using SQLPro.Core.Models;

namespace SQLPro.SnowflakeCore.Business
{
  public class SnowflakeConnectionDetails : SQLProConnectionDetails
  {
    /// <summary>
    /// The Snowflake role the user logs in with.
    /// </summary>
    public string Role { get; set; }

    /// <summary>
    /// This is the warehouse that will be chosen. It is nullable.
    /// </summary>
    public string Warehouse { get; set; }

    public static IEnumerable<SnowflakeConnectionDetails> FromDBCs(IEnumerable<SnowflakeDatabaseConnectionDetails> toConvertArray)
    {
      var returnArray = new List<SnowflakeConnectionDetails>();

      // The result is built eagerly with one new object per input in the same order, so an empty
      // input gives an empty list.
      foreach (var item in toConvertArray)
      {
        var converted = new SnowflakeConnectionDetails();
        converted.CopyFrom(item);
        converted.Role = item.Role;
        converted.Warehouse = item.Warehouse;

        returnArray.Add(converted);
      }

      return returnArray;
    }

    public static IEnumerable<SnowflakeDatabaseConnectionDetails> ToDBCs(IEnumerable<SnowflakeConnectionDetails> toConvertArray)
    {
      var returnArray = new List<SnowflakeDatabaseConnectionDetails>();

      foreach (var item in toConvertArray)
      {
        var converted = new SnowflakeDatabaseConnectionDetails();

        // Base fields go through CopyTo here, the reverse direction of the CopyFrom call in
        // FromDBCs.
        item.CopyTo(converted);

        converted.Role = item.Role;
        converted.Warehouse = item.Warehouse;

        returnArray.Add(converted);
      }

      return returnArray;
    }
  }
}
