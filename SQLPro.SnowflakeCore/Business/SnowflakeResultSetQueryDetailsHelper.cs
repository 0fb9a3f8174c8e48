using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SQLPro.Core.Business;

namespace SQLPro.SnowflakeCore.Business
{
  class SnowflakeResultSetQueryDetailsHelper : ISQLProResultSetQueryDetailsHelper
  {
    private static Regex tableNameRegex;

    static SnowflakeResultSetQueryDetailsHelper()
    {
      tableNameRegex = new Regex(@"FROM\s+(([^\s,;]+)(?:\s*,\s*([^ ,]+))*)\s*",
        RegexOptions.IgnoreCase);
    }

    public IList<string> TablePathFromQuery(string query, SQLProDBC dbc)
    {
      // Don't run this regex by default... Causes delay on typing.
      if (String.IsNullOrEmpty(query) || query.Length > 1000)
      {
        return null;
      }

      // We will not support joins
      if(-1 != query.IndexOf("join", StringComparison.OrdinalIgnoreCase))
      {
        return null;
      }

      var match = tableNameRegex.Match(query);
      if (match == null)
      {
        return null;
      }

      // Now determine if valid.
      // Index 0 holds the full match of the string.
      if (match.Groups.Count <= 2)
      {
        return null;
      }

      var found = match.Groups[2].Value;

      if (String.IsNullOrEmpty(found))
      {
        return null;
      }

      return found.Split('.').ToList();
    }

    public IList<string> LoadPrimaryKeys(IList<string> tablePath, SQLProDBC dbc)
    {
      if (tablePath == null || tablePath.Count() < 1)
      {
        return null;
      }

      // Not yet supported.
      return null;
    }

    public IList<SQLProResultsForeignKeyModel> LoadForeignKeys(IList<string> tablePath, SQLProDBC dbc)
    {
      // Not yet supported
      return null;
    }
  }
}
