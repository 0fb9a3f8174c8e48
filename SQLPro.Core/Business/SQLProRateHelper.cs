/*
 * Decides when to ask the user to rate the app, through one shared instance that loads a small
 * JSON record from the user's application data folder when first used. A new app version resets
 * the record. ShouldRate then needs ten days since LastRateDate, at least ten completed queries
 * and no rating for this version. IncreaseQueryCompleteCount and PromptToRate each save at once,
 * and a failed save turns off ShouldRate and the counting for the rest of the process.
 */
using System;
using System.IO;
using Jalsanix.Core;
using Newtonsoft.Json;

namespace SQLPro.Core.Business
{
    public sealed class SQLProRateHelper
    {
        private class RateModel
        {
            public Version LastSeenVersion { get; set; } = null;
            public Version LastRatedVersion { get; set; } = null;
            /// <summary>
            /// Year-one placeholder, replaced in the constructor whenever the version differs.
            /// </summary>
            public DateTime LastRateDate { get; set; } = new DateTime(0);
            public uint QueryCompleteCount { get; set; } = 0;
        }

        // Singleton instance
        private static readonly SQLProRateHelper instance = new SQLProRateHelper();
        /// <summary>
        /// Set only when SaveChanges fails; a failed load is ignored and the defaults are used.
        /// </summary>
        private bool failedToAccessRateFile = false;

        private DateTime canRateDate { get; set; }

        private Version CurrentAppVersion => System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

        private RateModel rateModel { get; set; }

        #region Constructor(s)

        SQLProRateHelper()
        {
            this.rateModel = new RateModel();
            // First things first .. Load our rate file
            try
            {
                // Any read or parse failure is swallowed, and the fresh model is kept.
                if (File.Exists(RateDetailsPath))
                {
                    var loadValue = File.ReadAllText(RateDetailsPath);
                    // An empty file or a JSON null reads as null: keep the fresh model then
                    this.rateModel = JsonConvert.DeserializeObject<RateModel>(loadValue) ?? this.rateModel;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Version's != compares values, and a fresh or unreadable record has a null
            // LastSeenVersion, so the first run also resets the record.
            if (this.rateModel.LastSeenVersion != this.CurrentAppVersion)
            {
                // We are either a new version, or a new release. Reset things
                this.rateModel.LastSeenVersion = this.CurrentAppVersion;
                this.rateModel.LastRateDate = DateTime.UtcNow;
                this.rateModel.QueryCompleteCount = 0;
            }

            // Just in case there is an issue
            if (this.rateModel.LastRateDate > DateTime.UtcNow)
                this.rateModel.LastRateDate = DateTime.UtcNow;

            // Example: with a version first seen on the 1st, ShouldRate can return true from the
            // 11th, once ten queries have completed.
            this.canRateDate = this.rateModel.LastRateDate.AddDays(10);
        }

        #endregion

        // Meta
        public static SQLProRateHelper Instance
        {
            get { return instance; }
        }


        // Public methods
        public bool ShouldRate
        {
            get
            {
                if (this.failedToAccessRateFile)
                    return false;

                if (this.rateModel.LastRatedVersion == this.CurrentAppVersion)
                    return false;

                if (DateTime.UtcNow < this.canRateDate)
                    return false;

                if (10 > this.rateModel.QueryCompleteCount)
                    return false;

                return true;
            }
        }

        public void IncreaseQueryCompleteCount()
        {
            if (this.failedToAccessRateFile)
                return;

            // Once this version is rated, the count stops growing and nothing more is saved.
            if (this.rateModel.LastRatedVersion != null && this.rateModel.LastRatedVersion == this.CurrentAppVersion)
                return;

            this.rateModel.QueryCompleteCount++;
            this.SaveChanges();
        }

        #region Very Much Platform Specific

        /// <summary>
        /// Marks this version as rated, so ShouldRate stays false until the app version changes.
        /// </summary>
        public void PromptToRate()
        {
            Console.Write("Prompt to rate");
            this.rateModel.LastRatedVersion = this.CurrentAppVersion;
            this.rateModel.LastRateDate = DateTime.UtcNow;
            this.SaveChanges();
        }

        #endregion

        private void SaveChanges()
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(this.rateModel);
                File.WriteAllText(RateDetailsPath, jsonString);
            }
            catch (Exception e)
            {
                HSLogHelper.LogWarning("SQLProRateHelper Failed to SaveChanges.", e);
                this.failedToAccessRateFile = true;
            }
        }

        private static string RateDetailsPath
        {
            get
            {
                // The path is rebuilt, and the folder created, on every access. If that throws,
                // the folder path is returned without the file name.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppHelper.AppName);
                try
                {
                    if(!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    folder = Path.Combine(folder, "RateHelper.json");
                }
                catch(Exception e)
                {
                    HSLogHelper.LogWarning("SQLProRateHelper Failed to initialize RateDetailsPath.", e);
                }

                return folder;
            }
        }
    }
}
