/*
 * Exercises SnowflakeResultSetQueryDetailsHelper.TablePathFromQuery, which must give a schema and
 * table path for a single-table select and null for a join or a select without a table. It also
 * checks that SnowflakeClient.ExecuteQueryDetails, run on a TestConnection that was never opened,
 * reports its error both in the ref error string and in the one result set's messages.
 */
using System.Linq;
using SQLPro.Core.Business;
using SQLPro.SnowflakeCore.Business;
using SQLPro.Tests.Core;
using Xunit;

namespace SQLPro.Tests.Snowflake
{
    public class SnowflakeResultsTests
    {
        // Editing a result's cells needs the table the query read from.
        [Fact]
        public void TablePathIsTakenFromTheQuery()
        {
            var path = new SnowflakeResultSetQueryDetailsHelper().TablePathFromQuery("SELECT * FROM PUBLIC.ORDERS LIMIT 1000;", null);

            // The schema-qualified name is split at the dot, and the trailing LIMIT and semicolon
            // do not appear in the path.
            Assert.Equal(new[] { "PUBLIC", "ORDERS" }, path);
        }

        [Theory]
        [InlineData("SELECT * FROM PUBLIC.ORDERS o JOIN PUBLIC.ITEMS i ON o.ID = i.ORDER_ID")]
        [InlineData("SELECT CURRENT_VERSION()")]
        public void NoTablePathWhereRowsCannotBeTracedToOneTable(string query)
        {
            Assert.Null(new SnowflakeResultSetQueryDetailsHelper().TablePathFromQuery(query, null));
        }

        // A statement run without a connection is reported, in the error and in its result's messages.
        [Fact]
        public void StatementWithoutAConnectionIsReported()
        {
            var client = new SnowflakeClient(null) { DatabaseConnectionDetails = new TestConnection() };
            var resultSetHelper = new HSDatabaseResultSetHelper();
            string errorMessage = null;

            // Both helper and error string are passed by ref, so the client's output is read back
            // from these locals.
            client.ExecuteQueryDetails(new[] { new HSQueryDetails() { TargetQuery = "SELECT 1" } }, ref resultSetHelper, null, ref errorMessage);

            Assert.NotEmpty(errorMessage);
            Assert.Equal(new[] { errorMessage }, resultSetHelper.ResultSets.Single().Messages);
        }
    }
}
