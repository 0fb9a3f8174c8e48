/*
 * Base for a store of recent connections: subclasses list, add, update and remove connection
 * objects. The shared helpers write and read the list as JSON encrypted with SecureJSON under one
 * fixed key. Saving serializes the given details, encrypts the text and overwrites the file, and
 * loading reverses those steps in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Automation;
using Newtonsoft.Json;
using Jalsanix.Core.Business;
using Jalsanix.Core;
using SQLPro.Core.Models;
using SQLPro.Core.Chilkat;

namespace SQLPro.Core.Business
{
    /// <summary>
    /// This class will help maintain a list of our recently connected databases
    /// </summary>
    public abstract class SQLProRecentConnectionHelper
    {
        public const string SQLProConnectionEncryptionKey = "CONNECTION_ENCRYPTION_KEY_PLACEHOLDER";

        public abstract IEnumerable<SQLProDBC> DBCs();
        public abstract void AddNewDBC(SQLProDBC dbc);
        /// <summary>
        /// Our file where the connections could be stored. Need to be in overriden class to avoid static ownership issues.
        /// </summary>
        protected abstract string ConnectionsFilename { get; }

        /// <summary>
        /// Path of where our files will live.
        /// </summary>
        public static string BasePath
        {
            get
            {
                // The path is recomputed on every read, and each read tries to create the folder
                // under the user's application data. If that fails, a warning is logged but the
                // path is still returned, so a later read or write there will throw.
                var basePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SQLPro");
                try
                {
                    if (!Directory.Exists(basePath))
                        Directory.CreateDirectory(basePath);
                }
                catch (Exception ex)
                {
                    HSLogHelper.LogWarning("SQLProRateHelper Failed to initialize RateDetailsPath.", ex);
                }

                return basePath;
            }
        }

        public abstract void UpdateDBC(SQLProDBC dbc);
        public abstract void RemoveDBCByID(string connectionId);

        /// <summary>
        /// Set by a subclass's DBCs() while the connections file is there but does not load, so that
        /// adding a connection does not write over it.
        /// </summary>
        protected bool connectionsFileUnreadable;

        protected SQLProRecentConnectionHelper()
        {
        }

        protected static void SaveDBCs(IEnumerable<SQLProConnectionDetails> itemsToSave, string filePath)
        {
            // Here filePath is taken relative to BasePath, whereas LoadConnectionFromFile uses its
            // argument as given.
            var connectionFilePath = Path.Combine(BasePath, filePath);

            var jsonContent = JsonConvert.SerializeObject(itemsToSave);

            var encryptedContent = SecureJSON.StringToSecureJSON(jsonContent, SQLProRecentConnectionHelper.SQLProConnectionEncryptionKey);
            // Save it

            File.WriteAllText(connectionFilePath, encryptedContent);
        }

        protected IEnumerable<T> LoadConnectionFromFile<T>(string connectionsFile)
        {
            var body = File.ReadAllText(connectionsFile);

            // An empty file yields an empty sequence without decryption, and a missing file makes
            // File.ReadAllText throw.
            if (string.IsNullOrEmpty(body))
                return new T[0];

            return JsonConvert.DeserializeObject<IEnumerable<T>>(SecureJSON.StringFromSecureJSON(body, SQLProRecentConnectionHelper.SQLProConnectionEncryptionKey));
        }
    }
}
