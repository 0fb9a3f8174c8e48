using System;
using System.Linq;
using System.Text.RegularExpressions;

using SQLPro.Core.Business;

namespace SQLPro.SnowflakeCore.Business
{
  public sealed class SnowflakeEscaper : SQLEscaper
  {
    private static Regex requiresEscapeRegex;

    private static readonly Lazy<SnowflakeEscaper> lazy =
      new Lazy<SnowflakeEscaper>(() => { return new SnowflakeEscaper(); });

    private static SnowflakeAutocompleteHelper autocompleteHelperInstance =
      new SnowflakeAutocompleteHelper(null);

    static SnowflakeEscaper()
    {
      requiresEscapeRegex = new Regex(@"[a-z_0-9]+",
        RegexOptions.IgnoreCase);
    }

    /// <value>
    /// The Singleton SnowflakeEscaper instance.
    /// </value>
    public static SnowflakeEscaper Instance
    {
      get
      {
        return lazy.Value;
      }
    }

    /// <summary>
    /// Returns the escaped version of a database object value, safe for use as SQL in queries.
    /// </summary>
    /// <param name="objectToEscape">
    /// Mandatory- The database object to escape.
    /// </param>
    /// <param name="objectType">
    /// Optional- Determines how escaping is to be handled.  Pass SQLEscaperObjectType.ForImport if
    /// the target escaped values is to be used in an import sql file; otherwise, delimiters will be
    /// applied when handling string values.
    /// </param>
    /// <returns>
    /// The escaped database value.
    /// </returns>
    protected override string ActualEscapeColumnValue(object objectToEscape, SQLEscaperObjectType objectType = SQLEscaperObjectType.Normal)
    {
      if (objectToEscape is string)
      {
        var stringValue = objectToEscape as string;

        // Double the single quote delimiters in the string.
        stringValue = stringValue.Replace("'", "''");

        if (objectType == SQLEscaperObjectType.ForImport)
        {
          return stringValue;
        }

        return $"'{stringValue}'";
      }
      else if (objectToEscape is byte[])
      {
        var bytes = (byte[])objectToEscape;
        return "0x" + BitConverter.ToString(bytes).Replace("-", String.Empty);
      }

      return objectToEscape.ToString();
    }

    public override string EscapeTableName(string tableName)
    {
      if (String.IsNullOrEmpty(tableName))
      {
        return String.Empty;
      }

      // If already escaped... do not continue.
      if ('"' == tableName.ToCharArray().First())
      {
        return tableName;
      }

      if (requiresEscapeRegex.Match(tableName).Length != tableName.Length)
      {
        return $"\"{tableName}\"";
      }

      // Check if this is a keyword.
      foreach (var keyword in autocompleteHelperInstance.AllKeywords())
      {
        if (keyword.Equals(tableName, StringComparison.OrdinalIgnoreCase))
        {
          return $"\"{tableName}\"";
        }
      }


      return tableName;
    }

  }
}
