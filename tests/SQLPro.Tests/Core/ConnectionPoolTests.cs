/*
 * Checks which client SQLProDatabaseConnectionPool.ExecuteQuery hands to a query. Run returns the
 * client its callback received, so the tests compare clients by reference across runs. A pooled
 * run with the same connection details must get the same client again, while a different database,
 * an added SSH tunnel or an unpooled run must get another.
 */
using System.Collections.Generic;
using System.Threading;
using SQLPro.Core.Business;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class ConnectionPoolTests
    {
        private static SQLProDatabaseClient Run(SQLProDBC dbc, bool allowPooled = true)
        {
            SQLProDatabaseClient used = null;
            string error = null;
            // The callback only stores the client it is given, and the assertion also requires
            // ExecuteQuery to report success.
            Assert.True(SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) => used = client, dbc, ref error, allowPooled));
            // The client goes back to the pool in the background.
            Thread.Sleep(1000);
            return used;
        }

        private static TestConnection Connection(string database) =>
            new TestConnection() { Host = "pool.test", Port = 5, Username = "u", Password = "p", Database = database };

        [Fact]
        public void AClientIsReusedOnlyForTheSameConnection()
        {
            var first = Run(Connection("sales"));

            Assert.Same(first, Run(Connection("sales")));
            Assert.NotSame(first, Run(Connection("hr")));
            // These are the same host, port, login and database as first, with only an SSH tunnel
            // added, so the tunnel takes part in deciding which client is reused.
            Assert.NotSame(first, Run(new TestConnection() { Host = "pool.test", Port = 5, Username = "u", Password = "p", Database = "sales", SSHTunnelModel = new SQLPro.Core.Chilkat.HSSSHTunnelModel() { SSHHostName = "jump" } }));
        }

        [Fact]
        public void AnUnpooledRunLeavesNoClientBehind()
        {
            var unpooled = Run(Connection("unpooled"), allowPooled: false);

            // After an unpooled run the client is disconnected, and a later pooled run with the
            // same details must not get it back.
            Assert.False(unpooled.IsConnected());
            Assert.NotSame(unpooled, Run(Connection("unpooled")));
        }
    }
}
