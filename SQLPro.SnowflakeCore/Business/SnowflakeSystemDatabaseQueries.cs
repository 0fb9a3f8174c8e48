/*
 * Loads Snowflake's named SQL queries from an embedded plist resource once per process, in the
 * static constructor, and serves them by title. Key elements set the current title and each string
 * element read is stored, trimmed, under the latest title, so a repeated title keeps the last
 * string.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SQLPro.Core.Business;
using System.IO;
using System.Security.Cryptography;

namespace SQLPro.SnowflakeCore.Business
{
  class SnowflakeSystemDatabaseQueries : HSSystemDatabaseQueryHelper
  {
    private static IDictionary<string, string> queryLookup;

    public override string QueryByTitle(string queryTitle)
    {
      // An unknown title throws KeyNotFoundException, since the dictionary indexer is used.
      return queryLookup[queryTitle];
    }

    static SnowflakeSystemDatabaseQueries()
    {
      queryLookup = new Dictionary<string, string>();

      string plistString = String.Empty;

      using (Stream resourceStream = typeof(SnowflakeSystemDatabaseQueries).Assembly.GetManifestResourceStream("SQLPro.SnowflakeCore.Assets.SnowflakeBackingQueries.plist"))
      using (StreamReader reader = new StreamReader(resourceStream))
      {
        plistString = reader.ReadToEnd();
      }

      // https://stackoverflow.com/questions/29123321/xmlexception-unsupportedversion
      // https://docs.microsoft.com/en-us/dotnet/standard/security/vulnerabilities-xml#mitigation
      try
      {
        var settings = new XmlReaderSettings();
        // No resolver and ignored DTD processing let the plist's DOCTYPE be read past without
        // fetching anything external.
        settings.XmlResolver = null;
        settings.DtdProcessing = DtdProcessing.Ignore;

        var currentKey = string.Empty;

        var reader = XmlReader.Create(new StringReader(plistString), settings);
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name.Equals("key", StringComparison.OrdinalIgnoreCase))
            {
              currentKey = reader.ReadElementContentAsString();
            }
            else if (reader.Name.Equals("string", StringComparison.OrdinalIgnoreCase))
            {
              var valueString = reader.ReadElementContentAsString().Trim();

              queryLookup[currentKey] = valueString;
            }
          }
        }

      }
      catch (Exception ex)
      {
        // A parse failure is only written to the console; queries read before it stay available
        // and later ones are missing.
        Console.Write(ex.Message);
      }
    }


    public SnowflakeSystemDatabaseQueries(SQLProDBC dbc) : base(dbc) { }
  }
}
