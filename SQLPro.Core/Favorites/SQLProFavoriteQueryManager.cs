/*
 * Keeps the process-wide set of named favourite SQL queries. Each query is stored as its own
 * encrypted .fav file in a Favorites folder under the roaming application-data folder, and the
 * file name without its extension is the favourite's name. The shared instance is created on first
 * use and loads every file once. SaveFavorites treats the list it is given as the complete set: it
 * rewrites each favourite, deletes any other .fav file, then replaces the in-memory list. The
 * Favorites setter keeps a parallel name/query pair list in step.
 */
using Jalsanix.Core;
using Jalsanix.Core.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SQLPro.Core.Favorites
{
    public class SQLProFavoriteQueryManager
    {
        /// <summary>
        /// Passed to both StringToSecureJSON and StringFromSecureJSON, so a file only decodes with
        /// the same value it was written with.
        /// </summary>
        private const string SQLProFavoritesEncryptionKey = "SQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKeySQLProFavoritesEncryptionKey";

        /// <summary>
        /// Volatile so the unlocked null check in Instance reads the latest reference published by
        /// other threads.
        /// </summary>
        private static volatile SQLProFavoriteQueryManager _sharedInstance = null;
        static object _sharedInstanceLock = new object();

        IList<SQLProFavoriteQuery> _favorites;
        /// <summary>
        /// Name/query pairs rebuilt only by the Favorites setter; it is null when the setter
        /// received null, even though _favorites is then an empty list.
        /// </summary>
        IList<KeyValuePair<string, string>> _favoritesList;

        /// <summary>
        /// Recomputed on every access; a failure to create the folder is logged and the path is
        /// still returned, so later file calls raise their own errors.
        /// </summary>
        string BasePath
        {
            get
            {
                string retVal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SQLPro");
                retVal = Path.Combine(retVal, "Favorites");

                try
                {
                    if (!Directory.Exists(retVal))
                        Directory.CreateDirectory(retVal);
                }
                catch (Exception ex)
                {
                    HSLogHelper.LogWarning("SQLProFavoriteQueryManager failed to create favoritesPath.", ex);
                }

                return retVal;
            }
        }

        /// <summary>
        /// The second null check inside the lock stops two threads that both passed the first check
        /// from each building and loading an instance.
        /// </summary>
        public static SQLProFavoriteQueryManager Instance
        {
            get
            {
                if (_sharedInstance == null)
                {
                    lock (_sharedInstanceLock)
                    {
                        // Could have been initialized before
                        if (_sharedInstance == null)
                        {
                            // Published only once loaded, so the unlocked check never sees an
                            // instance without its favourites.
                            var instance = new SQLProFavoriteQueryManager();
                            instance.LoadFavorites();
                            _sharedInstance = instance;
                        }
                    }
                }

                return _sharedInstance;
            }
        }
        public IList<SQLProFavoriteQuery> Favorites
        {
            get
            {
                return _favorites;
            }
            // Always leaves _favorites non-null and free of null items, in a new list. Example:
            // [A, null, B] gives Favorites [A, B] and FavoritesList [(A.Name, A.Query), (B.Name,
            // B.Query)]; null gives an empty Favorites and a null FavoritesList.
            private set
            {
                // Cannot be null
                _favorites = value ?? new List<SQLProFavoriteQuery>();
                // Remove any null items
                _favorites = _favorites.Where(x => x != null).ToList();

                // Update our favorites collection list
                if (value == null)
                    _favoritesList = null;
                else
                    _favoritesList = _favorites.Select(f => new KeyValuePair<string, string>(f.Name, f.Query)).ToList();
            }
        }

        public IList<KeyValuePair<string, string>> FavoritesList
        {
            get { return _favoritesList; }
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no favourites.
        /// </summary>
        public IList<string> FavoriteNames
        {
            get
            {
                if (Favorites == null || Favorites.Count == 0)
                    return null;

                return Favorites.Select(f => f.Name).ToList();
            }
        }

        public void LoadFavorites()
        {
            string favoritesPath = BasePath;

            try
            {
                if (!System.IO.Directory.Exists(favoritesPath))
                    System.IO.Directory.CreateDirectory(favoritesPath);
            }
            catch (Exception ex)
            {
                HSLogHelper.LogWarning("SQLProFavoriteQueryManager:LoadFavoritesForDBC failed to create favoritesPath.", ex);
                Favorites = null;
                return;
            }

            var files = Directory.GetFiles(favoritesPath);
            if (files == null || files.Length == 0)
            {
                Favorites = null;
                return;
            }

            var loadedFavorites = new List<SQLProFavoriteQuery>();
            foreach (var file in files)
            {
                var favorite = LoadFavorite(file);
                if (favorite != null)
                    loadedFavorites.Add(favorite);
            }

            // Order alphabetically
            loadedFavorites = loadedFavorites.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();

            // Sorted by ordinal case-insensitive comparison, so "beta", "Alpha", "alpha2" come out
            // as Alpha, alpha2, beta.
            Favorites = loadedFavorites;
        }

        /// <summary>
        /// The sequence given is enumerated three times (write loop, sort, ToList), so a lazily
        /// computed one is evaluated again each time.
        /// </summary>
        public void SaveFavorites(IEnumerable<SQLProFavoriteQuery> favoritesToUpdate)
        {
            string favoritesPath = BasePath;

            try
            {
                if (!System.IO.Directory.Exists(favoritesPath))
                    System.IO.Directory.CreateDirectory(favoritesPath);
            }
            catch (Exception ex)
            {
                HSLogHelper.LogWarning("SQLProFavoriteQueryManager:SaveFavorites.", ex);
                return;
            }

            // Remove any that are not in our updated
            var customFilesToSave = new List<string>();

            foreach (var favorite in favoritesToUpdate)
            {
                // The favourite's name becomes the file name, so two favourites with the same name
                // write one file and the last one wins.
                string name = favorite.Name + ".fav";
                customFilesToSave.Add(name);

                string path = System.IO.Path.Combine(favoritesPath, name);

                SaveFavorite(path, favorite);

            }

            // Now remove those not written
            var filesPresent = System.IO.Directory.GetFiles(favoritesPath);
            // Deletes every .fav file whose name is not one just written, ignoring case as the file
            // system does: writing "Orders.fav" over "orders.fav" keeps the old casing. Example:
            // saving A and B with A.fav, B.fav, C.fav and notes.txt present deletes only C.fav. A
            // failed delete is logged and the loop goes on.
            foreach (var file in filesPresent)
            {
                var filename = System.IO.Path.GetFileName(file);
                // Ignore non-favorite files
                if (!filename.EndsWith(".fav", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Was this updated?
                if (customFilesToSave.Contains(filename, StringComparer.OrdinalIgnoreCase))
                {
                    // This was updated
                    continue;
                }

                // This should be removed as it not having been updated
                try
                {
                    System.IO.File.Delete(file);
                }
                catch (Exception ex)
                {
                    HSLogHelper.LogError(string.Format("Failed to remove favorite file {0}", file), ex);
                }
            }

            // Order alphabetically
            favoritesToUpdate = favoritesToUpdate.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase);
            // The in-memory list is replaced even if some writes or deletes failed.
            Favorites = favoritesToUpdate.ToList();
        }

        /// <summary>
        /// Case-insensitive match on name, and the first hit wins; returns an empty string rather
        /// than null when nothing matches.
        /// </summary>
        public string QueryForFavorite(string favoriteName)
        {
            var favorite = Favorites.Where(f => f.Name.Equals(favoriteName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (favorite == null)
                return string.Empty;
            return favorite.Query;
        }

        /// <summary>
        /// Only the query text is written, since the name lives in the file name; a null query is
        /// stored as empty text.
        /// </summary>
        void SaveFavorite(string favoritePath, SQLProFavoriteQuery favoriteQuery)
        {
            String text = SecureJSON.StringToSecureJSON(favoriteQuery.Query ?? string.Empty, SQLProFavoritesEncryptionKey);
            HSFile.WriteAllTextRetryOnLocked(favoritePath, text, 5);
        }

        SQLProFavoriteQuery LoadFavorite(string favoriteFile)
        {
            // Filter out non-favorite files
            if (string.IsNullOrEmpty(favoriteFile))
                return null;

            // Returns null for empty paths or non-.fav files; for .fav files the last four
            // characters are cut, so "Daily report.fav" becomes the name "Daily report".
            string filename = System.IO.Path.GetFileName(favoriteFile);
            if (!filename.EndsWith(".fav", StringComparison.OrdinalIgnoreCase))
                return null;

            // Strip out the .fav
            filename = filename.Substring(0, filename.Length - 4);

            var favoriteQueryFileContents = HSFile.ReadAllTextRetryOnLocked(favoriteFile, 5);

            // Decode it
            String decoded = SecureJSON.StringFromSecureJSON(favoriteQueryFileContents, SQLProFavoritesEncryptionKey);

            return new SQLProFavoriteQuery()
            {
                Name = filename,
                Query = decoded
            };
        }
    }
}
