/*
 * Loads the embedded PostgresBackingQueries.plist once, before the type is first used, into a
 * static dictionary that maps query titles to SQL text for every instance's QueryByTitle. Each key
 * element sets the current title, and the next string element's trimmed text is stored under it. A
 * parse error is written to the console, and the entries read so far are kept.
 */
namespace SQLPro.PostgresCore.Business
{
    using SQLPro.Core.Business;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Xml;
    using SQLPro.Resources;

    internal class PostgresSystemDatabaseQueries : HSSystemDatabaseQueryHelper
	{
		private static IDictionary<string, string> queryLookup;

		public override string QueryByTitle(string queryTitle)
		{
            // A title that is not in the plist throws KeyNotFoundException.
            return queryLookup[queryTitle];
		}

		static PostgresSystemDatabaseQueries()
		{
			queryLookup = new Dictionary<string, string>();

			string plistText = string.Empty;

            using (Stream stream = typeof(PostgresSystemDatabaseQueries).GetTypeInfo().Assembly.GetManifestResourceStream("SQLPro.PostgresCore.Assets.PostgresBackingQueries.plist"))
            using (StreamReader sr = new StreamReader(stream))
                plistText = sr.ReadToEnd();

            try
			{
				XmlReaderSettings xmlSettings = new XmlReaderSettings();
				// The DTD named by the plist is neither fetched nor processed.
				xmlSettings.XmlResolver = null;
				xmlSettings.DtdProcessing = DtdProcessing.Ignore;

				string currentKey = string.Empty;

				XmlReader xmlReader = XmlReader.Create(new StringReader(plistText), xmlSettings);
				while (xmlReader.Read()) 
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						if (xmlReader.Name.Equals("key", StringComparison.OrdinalIgnoreCase)) 
						{
							// We are a key. What is the name right after?
							currentKey = xmlReader.ReadElementContentAsString();
						}
						else if (xmlReader.Name.Equals("string", StringComparison.OrdinalIgnoreCase))
						{
							// If a title repeats, the last string wins.
							queryLookup[currentKey] = xmlReader.ReadElementContentAsString().Trim();
						}
					}
				}
			}
			catch (Exception exc)
			{
				Console.Write(exc.Message);
			}
  		}

		public PostgresSystemDatabaseQueries(SQLProDBC dbc)
			: base(dbc)
		{
		}

    }
}
