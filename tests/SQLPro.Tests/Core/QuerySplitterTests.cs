using System.Collections.Generic;
using System.Linq;
using SQLPro.Core.Business;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class QuerySplitterTests
    {
        private static IList<HSQueryDetails> Split(string script)
        {
            IList<HSQueryDetails> result = null;
            new TestConnection().CreateQuerySplitter(details => result = details).SplitQuery(script);
            return result;
        }

        [Fact]
        public void AScriptSplitsIntoStatementsWithTheirRangesAndLines()
        {
            string script = "SELECT 1;\n\n  UPDATE t SET a = 'x;y' -- c;\n  WHERE b = 2;\nDELETE FROM t\n";

            var details = Split(script);

            Assert.Equal(new[] { "SELECT 1;", "UPDATE t SET a = 'x;y' -- c;\n  WHERE b = 2;", "DELETE FROM t" }, details.Select(d => d.TargetQuery));
            Assert.Equal(new uint[] { 0, 2, 4 }, details.Select(d => d.LineNumberOffset));
            foreach (var detail in details)
                Assert.Equal(detail.TargetQuery, script.Substring((int)detail.QueryRange.Location, (int)detail.QueryRange.Length));
        }

        [Theory]
        [InlineData("CREATE FUNCTION f() RETURNS int AS $$ BEGIN RETURN 1; END $$ LANGUAGE plpgsql;\nSELECT f();", 2)]
        [InlineData("/* a; /* b; */ c; */ SELECT 1;", 1)]
        [InlineData("SELECT 'a;b'; SELECT \"c;d\";", 2)]
        [InlineData("CREATE PROCEDURE p AS\nBEGIN\n  SELECT 1;\n  SELECT 2;\nEND;\nSELECT 3;", 2)]
        [InlineData("  \n ", 0)]
        public void DelimitersInsideBodiesAndCommentsDoNotSplit(string script, int statements)
        {
            Assert.Equal(statements, Split(script).Count);
        }
    }
}
