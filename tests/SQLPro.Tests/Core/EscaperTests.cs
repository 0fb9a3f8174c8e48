using System;
using SQLPro.Core.Business;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class EscaperTests
    {
        // Escapes as the engines do: names in double quotes, values quoted unless given as numbers.
        private sealed class QuotingEscaper : SQLEscaper
        {
            protected override string ActualEscapeColumnValue(object objectToEscape, SQLEscaperObjectType objectType = SQLEscaperObjectType.Unknown)
            {
                string text = objectToEscape.ToString().Replace("'", "''");
                return objectType == SQLEscaperObjectType.Number ? text : "'" + text + "'";
            }

            public override string EscapeTableName(string tableName) => "\"" + tableName + "\"";
        }

        [Fact]
        public void NamesAndValuesAreEscapedAndNullIsWrittenAsNull()
        {
            var escaper = new QuotingEscaper();

            Assert.Equal("\"dbo\".\"Order Lines\"", escaper.EscapeTablePath("dbo", "Order Lines"));
            Assert.Equal("\"Order Lines\"", escaper.EscapeTablePath(new[] { null, "Order Lines" }));
            Assert.Equal("'O''Brien'", escaper.EscapeColumnValue("O'Brien"));
            // The engines name the same kinds of value differently; a check for one name takes them all.
            Assert.Equal("5", escaper.EscapeColumnValue("5", SQLEscaperObjectType.GenericVariable));
            Assert.Equal("'5'", escaper.EscapeColumnValue("5", SQLEscaperObjectType.SQLEscaperTypeString));
            Assert.Equal("NULL", escaper.EscapeColumnValue(null, SQLEscaperObjectType.String));
            Assert.Equal("NULL", escaper.EscapeColumnValue(DBNull.Value));
        }
    }
}
