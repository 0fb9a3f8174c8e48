/*
 * The most recently opened files, newest first, without duplicates and at most MaxFiles long,
 * kept in RecentFiles.json under the application data folder so that the list survives restarts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalsanix.Core.Business;
using Newtonsoft.Json;

namespace Jalsanix.Core.Helpers
{
    /// <summary>
    /// One shared instance, created on the first use of Instance, loads the saved list once;
    /// InsertFile changes the list and saves it.
    /// </summary>
    public sealed class RecentFileList
    {
        public const int MaxFiles = 10;

        private static readonly Lazy<RecentFileList> lazy = new Lazy<RecentFileList>(() => new RecentFileList());

        public static RecentFileList Instance { get { return lazy.Value; } }

        /// <summary>
        /// Serialises InsertFile so that concurrent inserts neither corrupt the list nor interleave
        /// their writes.
        /// </summary>
        private readonly object lockObject = new object();

        public List<string> RecentFiles { get; private set; }

        private static string FilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SQLPro", "RecentFiles.json");
            }
        }

        /// <summary>
        /// Starts empty, so a missing, unreadable or invalid file, or a saved JSON null, leaves the
        /// list empty; read errors are logged, not thrown.
        /// </summary>
        private RecentFileList()
        {
            RecentFiles = new List<string>();
            try
            {
                if (File.Exists(FilePath))
                    RecentFiles = JsonConvert.DeserializeObject<List<string>>(HSFile.ReadAllTextRetryOnLocked(FilePath, 5)) ?? new List<string>();
            }
            catch (Exception e)
            {
                HSLogHelper.LogWarning("RecentFileList: unable to read the recent files.", e);
            }
        }

        /// <summary>
        /// Moves the path to the front, dropping any earlier copy that differs only in case, then
        /// trims to MaxFiles. With ten entries, reinserting one of them keeps ten, while a new path
        /// makes eleven and the oldest is removed.
        /// </summary>
        public void InsertFile(string path)
        {
            lock (lockObject)
            {
                RecentFiles.RemoveAll(existing => string.Equals(existing, path, StringComparison.OrdinalIgnoreCase));
                RecentFiles.Insert(0, path);
                if (RecentFiles.Count > MaxFiles)
                    RecentFiles.RemoveRange(MaxFiles, RecentFiles.Count - MaxFiles);

                try
                {
                    // File.WriteAllText does not create missing folders; if the save fails, the
                    // change stays in memory only.
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    HSFile.WriteAllTextRetryOnLocked(FilePath, JsonConvert.SerializeObject(RecentFiles), 5);
                }
                catch (Exception e)
                {
                    HSLogHelper.LogWarning("RecentFileList: unable to save the recent files.", e);
                }
            }
        }
    }
}
