/*
 * Checks that the recent-file list keeps ten entries with the newest first, and treats paths that
 * differ only in letter case as one entry. It also checks that the list is saved, so a new
 * instance built through the non-public constructor reads the same list.
 */
using System;
using System.Linq;
using Jalsanix.Core.Helpers;
using Xunit;

namespace SQLPro.Tests.JalsanixCore
{
    public class RecentFilesTests
    {
        [Fact]
        public void NewestFileComesFirstOnceAndTheListSurvivesARestart()
        {
            for (int i = 0; i < 12; i++)
                RecentFileList.Instance.InsertFile("/q/" + i + ".sql");
            RecentFileList.Instance.InsertFile("/Q/3.SQL");

            // After 0 to 11 are inserted, /Q/3.SQL replaces /q/3.sql at the front, and only ten
            // entries are kept. That drops 1 and 0, leaving 3, 11 down to 4, and 2.
            string[] expected = new[] { "/Q/3.SQL" }.Concat(new[] { 11, 10, 9, 8, 7, 6, 5, 4, 2 }.Select(i => "/q/" + i + ".sql")).ToArray();
            Assert.Equal(expected, RecentFileList.Instance.RecentFiles);
            Assert.Equal(expected, ((RecentFileList)Activator.CreateInstance(typeof(RecentFileList), true)).RecentFiles);
        }
    }
}
