/*
 * Checks that a query loader reports through exactly one of its two callbacks. Load starts
 * BeginLoadingQuery, records whichever callback fires, and returns both results, so the one that
 * did not fire stays null.
 */
using System;
using System.Threading;
using SQLPro.Core.Business.QueryLoader;
using SQLPro.Core.QueryLoader;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class QueryLoaderTests
    {
        private static (string loaded, string failed) Load(HSQueryLoader loader)
        {
            string loaded = null, failed = null;
            using (var done = new ManualResetEventSlim())
            {
                loader.BeginLoadingQuery(new TestConnection(), query => { loaded = query; done.Set(); }, error => { failed = error; done.Set(); });
                // The ten-second wait bounds the test, so it fails instead of hanging if neither
                // callback ever fires.
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
            return (loaded, failed);
        }

        [Fact]
        public void ALoaderCallsBackWithItsQuery()
        {
            Assert.Equal(("SELECT * FROM t;", null), Load(new SQLProStaticQueryLoader("SELECT * FROM t;")));
            Assert.Equal(("UPDATE t SET a = 1;", null), Load(SQLProQueryLoader.QueryLoaderWithBlock((ref string error) => "UPDATE t SET a = 1;")));
        }

        [Fact]
        public void AnErrorFromTheBlockFailsTheLoadWithThatError()
        {
            var loader = SQLProQueryLoader.QueryLoaderWithBlock((ref string error) =>
            {
                error = "Could not find column 'b'";
                // Setting error must make the load fail with that text, and this returned query
                // must not reach the success callback.
                return "/* Error */";
            });

            Assert.Equal((null, "Could not find column 'b'"), Load(loader));
        }
    }
}
