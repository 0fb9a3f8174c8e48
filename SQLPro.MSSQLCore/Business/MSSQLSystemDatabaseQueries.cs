/*
 * Loads the named SQL queries that the MSSQL code requests by title, such as ColumnsForTable and
 * List_PrimaryKeysForTable. The static constructor reads the embedded MSSQLBackingQueries.plist
 * once per process into a shared dictionary. Every instance answers QueryByTitle from that
 * dictionary, whatever its connection.
 */
using SQLPro.Core.Business;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SQLPro.MSSQLCore.Business
{
    internal class MSSQLSystemDatabaseQueries : HSSystemDatabaseQueryHelper
    {
        #region Variables
        private static IDictionary<string, string> queryLookup;
        #endregion

        #region Constructor
        static MSSQLSystemDatabaseQueries()
        {
            queryLookup = new Dictionary<string, string>();

            string backingQueries = string.Empty;
            using (Stream stream = typeof(MSSQLSystemDatabaseQueries).Assembly.GetManifestResourceStream("SQLPro.MSSQLCore.Assets.MSSQLBackingQueries.plist"))
            using (StreamReader reader = new StreamReader(stream))
            {
                backingQueries = reader.ReadToEnd();
            }

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();

                // Xml Injection fix: Add in the settings to prevent all of the following.
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Ignore;

                // The plist pairs each key element with the string element after it. The last key
                // text read becomes the title, the next string is trimmed and stored under it, and
                // a later duplicate title replaces the earlier query.
                string currentKey = string.Empty;

                using (XmlReader reader = XmlReader.Create(new StringReader(backingQueries), settings))
                {
                    while (reader.Read())
                    {
                        if (XmlNodeType.Element == reader.NodeType)
                        {
                            if (reader.Name.Equals("key", System.StringComparison.OrdinalIgnoreCase))
                            {
                                currentKey = reader.ReadElementContentAsString();
                            }
                            else if (reader.Name.Equals("string", System.StringComparison.OrdinalIgnoreCase))
                            {
                                string query = reader.ReadElementContentAsString().Trim();
                                queryLookup[currentKey] = query;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A parse error is only written to the console, and entries read before it stay in
                // the lookup.
                System.Console.Write(e.Message);
            }
        }
        #endregion

        #region Constructor
        public MSSQLSystemDatabaseQueries(SQLProDBC dbc) : base(dbc)
        {
        }
        #endregion

        public override string QueryByTitle(string queryTitle)
        {
            // An unknown title throws KeyNotFoundException from the indexer.
            return queryLookup[queryTitle];
        }
    }
}
