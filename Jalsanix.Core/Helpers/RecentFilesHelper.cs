/*
 * Records an opened path in the shared RecentFileList instance and, when the running application
 * has a jump list, also adds it to the list's recent category and applies the change;
 * GetRecentFiles hands back that same instance's RecentFiles list.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Shell;

namespace Jalsanix.Core.Helpers
{
    public sealed class RecentFilesHelper
    {
        #region PublicMembers

        public static void AddToList(string path)
        {
            RecentFileList.Instance.InsertFile(path);

            JumpList list = JumpList.GetJumpList(Application.Current);

            // Without a jump list the path is still recorded in RecentFileList; only the taskbar
            // entry is skipped.
            if (list == null)
                return;

            string dispName = Path.GetFileName(path);
            // The running program serves as both the program the task launches and its icon source,
            // with the file path passed as the command-line argument.
            string exe = System.Environment.ProcessPath;
            JumpList.AddToRecentCategory(new JumpTask()
            {
                ApplicationPath = exe,
                Arguments = path,
                Description = path,
                IconResourcePath = exe,
                Title = dispName
            });

            // show updates
            list.Apply();
        }

        public static List<string> GetRecentFiles()
        {
            return RecentFileList.Instance.RecentFiles;
        }

        #endregion PublicMembers
    }
}
