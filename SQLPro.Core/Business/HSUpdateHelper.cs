/*
 * Tells whether the Store holds a newer package of this program, and starts its download. Only a
 * Store (packaged) copy can ask; any other copy, or a Store that cannot be reached, reports no
 * update. The check runs once, off the UI thread, when the helper is first used; OnUpdateAvailable
 * is raised on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Jalsanix.Core;
using Jalsanix.Core.Threading;
using Windows.Services.Store;

namespace SQLPro.Core.Business
{
    public class HSUpdateHelper
    {
        private static readonly Lazy<HSUpdateHelper> instance = new Lazy<HSUpdateHelper>(() => new HSUpdateHelper());

        public static HSUpdateHelper Instance
        {
            get { return instance.Value; }
        }

        public event EventHandler OnUpdateAvailable;

        public bool IsUpdateAvailable { get; private set; }

        private HSUpdateHelper()
        {
            if (HSAppStoreHelper.IsAppStore)
            {
                Task.Run(CheckForUpdateAsync);
            }
        }

        private async Task CheckForUpdateAsync()
        {
            try
            {
                IReadOnlyList<StorePackageUpdate> updates = await StoreContext.GetDefault().GetAppAndOptionalStorePackageUpdatesAsync();
                if (0 == updates.Count)
                    return;

                IsUpdateAvailable = true;
                HSThread.RunOnMainThread(() => OnUpdateAvailable?.Invoke(this, EventArgs.Empty));
            }
            catch (Exception e)
            {
                HSLogHelper.LogWarning("Failed to check the Store for updates.", e);
            }
        }

        /// <summary>
        /// Asks the Store to download and install the update; the Store shows its own progress.
        /// </summary>
        public async void LaunchDownload()
        {
            try
            {
                StoreContext context = StoreContext.GetDefault();
                WinRT.Interop.InitializeWithWindow.Initialize(context, Process.GetCurrentProcess().MainWindowHandle);

                IReadOnlyList<StorePackageUpdate> updates = await context.GetAppAndOptionalStorePackageUpdatesAsync();
                if (0 == updates.Count)
                    return;

                await context.RequestDownloadAndInstallStorePackageUpdatesAsync(updates);
            }
            catch (Exception e)
            {
                HSLogHelper.LogError("Failed to download the update.", e);
            }
        }
    }
}
