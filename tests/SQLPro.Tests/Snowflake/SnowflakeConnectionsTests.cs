using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLPro.Core.Business;
using SQLPro.SnowflakeCore.Business;
using SQLPro.Tests.Core;
using Xunit;

namespace SQLPro.Tests.Snowflake
{
    public class SnowflakeConnectionsTests
    {
        // The part's connections file, written and read as the helper does it. The details class
        // itself registers the editor's highlighter when first used, which needs WPF, so the
        // saved form is followed here.
        private class ConnectionsFile : SnowflakeRecentConnectionHelper
        {
            public static void Save(IEnumerable<SnowflakeConnectionDetails> connections, string path)
            {
                SaveDBCs(connections, path);
            }

            public IEnumerable<SnowflakeConnectionDetails> Load(string path)
            {
                return LoadConnectionFromFile<SnowflakeConnectionDetails>(path);
            }
        }

        [Fact]
        public void SavedConnectionKeepsRoleAndWarehouse()
        {
            string path = Path.Combine(Path.GetTempPath(), "snowflake-connections-" + Guid.NewGuid() + ".json");
            try
            {
                var saved = new SnowflakeConnectionDetails
                {
                    ConnectionId = "c1", Host = "xy12345.eu-central-1.snowflakecomputing.com", Username = "ANALYST",
                    Database = "SALES", Role = "REPORTING", Warehouse = "COMPUTE_WH"
                };
                ConnectionsFile.Save(new[] { saved }, path);

                Assert.DoesNotContain("COMPUTE_WH", File.ReadAllText(path));

                var loaded = new ConnectionsFile().Load(path).Single();
                Assert.Equal(("c1", saved.Host, "ANALYST", "SALES", "REPORTING", "COMPUTE_WH"),
                    (loaded.ConnectionId, loaded.Host, loaded.Username, loaded.Database, loaded.Role, loaded.Warehouse));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Before any connection is saved, removing or updating one changes nothing; a saved file
        // that does not load is not written over by an add.
        [Fact]
        public void RemoveAndUpdateWithNoSavedFile()
        {
            var helper = new SnowflakeRecentConnectionHelper();

            helper.RemoveDBCByID("c1");
            helper.UpdateDBC(new TestConnection() { ConnectionId = "c1" });

            Assert.Empty(helper.DBCs());

            string path = Path.Combine(SQLProRecentConnectionHelper.BasePath, "SnowflakeConnections.json");
            File.WriteAllText(path, "not the saved connections");
            helper.AddNewDBC(new TestConnection());
            Assert.Equal("not the saved connections", File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
