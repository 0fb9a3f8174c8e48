/*
 * Opens the folder named Data inside the app's installed package location in File Explorer.
 */
using System;
using Windows.ApplicationModel;
using Windows.Storage;

namespace Jalsanix.UWP
{
    public static class AppDataHelper
    {
        public static async void OpenAppDataFolder()
        {
            // The folder is looked up under the package's install directory, not per-user storage.
            StorageFolder dataFolder = await Package.Current.InstalledLocation.GetFolderAsync("Data");
            await Windows.System.Launcher.LaunchFolderAsync(dataFolder);
        }
    }
}
