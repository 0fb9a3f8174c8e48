using System;
using System.Collections.Generic;
using Windows.Storage;
using Windows.System;

namespace Jalsanix.UWP
{

    public static class Launcher
    {
        public static void LaunchURL(System.Uri uri)
        {
            Windows.System.Launcher.LaunchUriAsync(uri).AsTask();
        }

        /// <summary>
        /// There is no nice API for "Launch Explorer and select file" on UWP, so built our own.
        /// </summary>
        /// <param name="folder">A string containing the path to the folder the explorer opens</param>
        /// <param name="selectedItems">A list of the paths to the files that are selected</param>
        public static async void LaunchExplorereAndSelectFiles(string folder,
            IEnumerable<string> selectedItems)
        {
            // Nothing awaits this method, so a path that is gone or out of reach is caught here
            // rather than ending the program.
            try
            {
                var options = new FolderLauncherOptions();
                foreach (var selectedItem in selectedItems)
                {
                    var file = await StorageFile.GetFileFromPathAsync(selectedItem);
                    options.ItemsToSelect.Add(file);
                }

                StorageFolder rootFolder = await StorageFolder.GetFolderFromPathAsync(folder);
                await Windows.System.Launcher.LaunchFolderAsync(rootFolder, options);
            }
            catch (Exception)
            {
                // Explorer is not opened.
            }
        }

    }
}
