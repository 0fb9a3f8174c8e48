/*
 * Exercises three stores that keep state beyond one object. The tests check that query history is
 * read back per connection, that the rating helper reads its file from the user's application data
 * folder, and that favorites saved by one manager load into a new one. The history helper and
 * rating helper are shared Instance objects, so these tests use real files and shared state.
 */
using System;
using System.IO;
using System.Linq;
using Jalsanix.Core;
using SQLPro.Core.Business;
using SQLPro.Core.Favorites;
using SQLPro.Core.History;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class HistoryAndFavoritesTests
    {
        [Fact]
        public void HistoryIsReadBackForItsConnectionNewestFirstWithoutRepeats()
        {
            var connection = new TestConnection() { ConnectionId = "history-test" };
            var history = SQLProQueryHistoryHelper.Instance;

            // The fixed ConnectionId keeps these entries apart from history recorded by other
            // tests on the shared Instance.
            history.AddQueryToHistory("SELECT 1;", connection);
            history.AddQueryToHistory("  SELECT 2;  ", connection);
            history.AddQueryToHistory("SELECT 1;", connection);

            // Trace of the adds: the list is [SELECT 1], then [SELECT 2, SELECT 1] with the spaces
            // trimmed, then the repeat moves SELECT 1 to the front instead of keeping a second
            // copy, giving [SELECT 1, SELECT 2].
            Assert.Equal(new[] { "SELECT 1;", "SELECT 2;" }, history.QueryHistoryForConnection(connection).Select(e => e.Query));
            // A connection with nothing recorded must read as null, not as an empty list.
            Assert.Null(history.QueryHistoryForConnection(new TestConnection() { ConnectionId = "other" }));
        }

        [Fact]
        public void AnEmptyRateFileReadsAsNoRatingYet()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppHelper.AppName);
            Directory.CreateDirectory(folder);
            // This overwrites any existing RateHelper.json with empty text, and ShouldRate must
            // then be false.
            File.WriteAllText(Path.Combine(folder, "RateHelper.json"), "");

            Assert.False(SQLProRateHelper.Instance.ShouldRate);
        }

        [Fact]
        public void SavedFavoritesAreTheWholeSetAndLoadBack()
        {
            var manager = new SQLProFavoriteQueryManager();
            manager.SaveFavorites(new[] { new SQLProFavoriteQuery() { Name = "old", Query = "SELECT 0;" } });
            // The second save replaces the whole first set, so "old" must not come back.
            manager.SaveFavorites(new[]
            {
                new SQLProFavoriteQuery() { Name = "orders", Query = "SELECT * FROM orders;" },
                new SQLProFavoriteQuery() { Name = "Accounts", Query = "SELECT * FROM accounts;" }
            });

            var reloaded = new SQLProFavoriteQueryManager();
            reloaded.LoadFavorites();

            // Names come back in sorted order, not in saved order, and the lookup by "ORDERS"
            // finds "orders" regardless of case.
            Assert.Equal(new[] { "Accounts", "orders" }, reloaded.FavoriteNames);
            Assert.Equal("SELECT * FROM orders;", reloaded.QueryForFavorite("ORDERS"));
        }
    }
}
