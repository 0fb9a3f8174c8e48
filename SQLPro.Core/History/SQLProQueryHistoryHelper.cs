/*
 * Stores each connection's query history as a JSON array of Query/When objects in a file named
 * after its ConnectionId, passed through SecureJSON with that ConnectionId on both write and read.
 * Reads and the read-modify-write in AddQueryToHistory run under one lock, so concurrent adds
 * through this instance do not drop entries. Adding a repeated query moves it to the front with a
 * fresh UTC time, and the list is capped at 100. Failures are logged and surface as null history
 * or a skipped save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLPro.Core.Business;
using System.Linq;
using Jalsanix.Core;
using Jalsanix.Core.Business;

namespace SQLPro.Core.History
{
    public class SQLProQueryHistoryHelper
    {
        /// <summary>
        /// Double-checked lazy singleton: the outer check avoids locking once the instance exists,
        /// and the inner check stops two threads that both saw null from each creating one.
        /// </summary>
        public static SQLProQueryHistoryHelper Instance
        {
            get
            {
                if (_sharedInstance == null)
                {
                    lock (_sharedInstanceLock)
                    {
                        if (_sharedInstance == null)
                        {
                            _sharedInstance = new SQLProQueryHistoryHelper();
                        }
                    }
                }
                return _sharedInstance;
            }
        }

        /// <summary>
        /// Guards every file read and write made through this instance; the Unlocked and Unsafe
        /// methods expect the caller to hold it.
        /// </summary>
        private object lockObject = new object();
        public SQLProQueryHistoryHelper()
        {
        }

        private static string QueryHistoryFolderPath
        {
            get
            {
                // C:\Users\username\AppData\Roaming\SQLPro\QueryHistory
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SQLPro");
                // Each missing folder level is created on every access, so callers can append a
                // file name to the result directly.
                if(!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path = Path.Combine(path, "QueryHistory");
                if(!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        public IEnumerable<SQLProQueryHistoryEntry> QueryHistoryForConnection(SQLProDBC dbc)
        {
            // Null from here or from the reader means no history.
            if(null == dbc || string.IsNullOrEmpty(dbc.ConnectionId))
            {
                return null;
            }

            lock(lockObject)
            {
                return UnlockedReadQueryHistoryForConnection(dbc);
            }
        }

        private List<SQLProQueryHistoryEntry> UnlockedReadQueryHistoryForConnection(SQLProDBC dbc)
        {
            var jsonFilePath = QueryHistoryFolderPath;
            jsonFilePath = Path.Combine(jsonFilePath, string.Format("{0}.json", dbc.ConnectionId));

            string jsonOriginal = string.Empty;
            try
            {
                // Any exception while reading or decoding is logged and yields null.
                jsonOriginal = SecureJSON.StringFromSecureJSON(HSFile.ReadAllTextRetryOnLocked(jsonFilePath, 5), dbc.ConnectionId);
            }
            catch(Exception ex)
            {
                HSLogHelper.LogWarning("UnlockedReadQueryHistoryForConnection failed to Load.", ex);
                return null;
            }

            if (string.IsNullOrEmpty(jsonOriginal))
            {
                return null;
            }

            JToken parsedJSON = null;
            try
            {
                parsedJSON = JsonConvert.DeserializeObject(jsonOriginal) as JToken;
            }
            catch(Exception ex)
            {
                HSLogHelper.LogWarning("Unable to deserialize query history.", ex);
                return null;
            }

            // Any root other than an array counts as no history.
            if (null == parsedJSON || !(parsedJSON is JArray))
            {
                return null;
            }

            var json = parsedJSON as JArray;
            var queries = new List<SQLProQueryHistoryEntry>();
            foreach (var query in json)
            {
                var queryString = query["Query"].ToObject<string>();
                // Normalised to UTC, matching the UtcNow stamps written by AddQueryToHistory.
                var when = query["When"].ToObject<DateTime>().ToUniversalTime();

                var record = new SQLProQueryHistoryEntry(queryString, when);
                queries.Add(record);
            }

            return queries;
        }

        public void AddQueryToHistory(string query, SQLProDBC dbc)
        {
            if (null == dbc || string.IsNullOrEmpty(dbc.ConnectionId))
            {
                return;
            }

            // Null and whitespace-only queries are dropped, and the text is trimmed before the
            // duplicate check.
            query = query ?? "";
            query = query.Trim();

            if (string.IsNullOrEmpty(query))
            {
                return;
            }

            // Queries longer than 1,048,576 characters are not recorded.
            const long MaxQueryLength = 1048576;
            if (query.Length > MaxQueryLength)
            {
                return;
            }

            lock (lockObject)
            {
                // The read and the write share one lock section, so a concurrent add cannot slip
                // between them and lose this entry.
                var queryHistory = UnlockedReadQueryHistoryForConnection(dbc);
                if (null == queryHistory)
                {
                    queryHistory = new List<SQLProQueryHistoryEntry>();
                }

                var newEntry = new SQLProQueryHistoryEntry(query, System.DateTime.UtcNow);

                // Exact, case-sensitive match: with history [A, B, C], adding B again gives [B, A,
                // C], with B carrying the new time.
                var queryIndex = queryHistory.FindIndex(e => e.Query.Equals(query));
                if (-1 != queryIndex)
                {
                    queryHistory.RemoveAt(queryIndex);
                }

                queryHistory.Insert(0, newEntry);
                // Removes entries from the end, the oldest, until 100 remain; 101 entries after
                // the insert lose the last one.
                while (queryHistory.Count > 100)
                {
                    queryHistory.Remove(queryHistory.Last());
                }

                UnsafeWriteHistoryConnections(queryHistory, dbc);
            }
        }

        const Formatting SHARED_FORMATTING = Formatting.Indented;

        // assumes locked.
        private void UnsafeWriteHistoryConnections(IEnumerable<SQLProQueryHistoryEntry> entries, SQLProDBC dbc)
        {
            // Builds the JSON by hand so each entry holds exactly the Query and When fields the
            // reader expects. Save failures are logged and swallowed, so the caller sees no error.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            using (System.IO.StringWriter sw = new System.IO.StringWriter(sb))
            {
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = SHARED_FORMATTING;
                    writer.WriteStartArray();

                    foreach (var entry in entries)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("Query");
                        writer.WriteValue(entry.Query);

                        writer.WritePropertyName("When");
                        writer.WriteValue(entry.When);

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();
                }
            }

            try
            {
                var json = sb.ToString();
                var jsonFilePath = Path.Combine(QueryHistoryFolderPath, string.Format("{0}.json", dbc.ConnectionId));

                // Encoded with ConnectionId, the same value the read path passes to
                // StringFromSecureJSON.
                var secureJSON = SecureJSON.StringToSecureJSON(json, dbc.ConnectionId);
                HSFile.WriteAllTextRetryOnLocked(jsonFilePath, secureJSON, 5);
            }
            catch (Exception ex)
            {
                HSLogHelper.LogWarning("Failed to save query history.", ex);
            }
        }

        /// <summary>
        /// Declared volatile so a thread that skips the lock in Instance sees a fully constructed
        /// object.
        /// </summary>
        private static volatile SQLProQueryHistoryHelper _sharedInstance = null;
        private static object _sharedInstanceLock = new object();
    }
}
