using System.Linq;
using SQLPro.SnowflakeCore.Business;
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

            Assert.Equal(new[] { "PUBLIC", "ORDERS" }, path);
        }

        [Theory]
        [InlineData("SELECT * FROM PUBLIC.ORDERS o JOIN PUBLIC.ITEMS i ON o.ID = i.ORDER_ID")]
        [InlineData("SELECT CURRENT_VERSION()")]
        public void NoTablePathWhereRowsCannotBeTracedToOneTable(string query)
        {
            Assert.Null(new SnowflakeResultSetQueryDetailsHelper().TablePathFromQuery(query, null));
        }
    }
}
