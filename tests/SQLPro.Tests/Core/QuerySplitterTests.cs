/*
 * Drives the query splitter of a test connection and checks three things: the statements, source
 * ranges and starting lines it reports; which delimiters it ignores inside strings, comments,
 * routine bodies and DELIMITER changes; and how the whitespace tokenizer cuts text at split
 * symbols. Split captures the list that the splitter hands to its completion block and returns it
 * right after SplitQuery, so the tests depend on that block having run before SplitQuery returns.
 */
using System.Collections.Generic;
using System.Linq;
using Jalsanix.Core.MacOSCompatibility;
using SQLPro.Core.Business;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.SQLHelpers;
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
            // Each reported range must cut exactly the reported text out of the original script,
            // so trimming has to move Location and Length and not only shorten the string.
            foreach (var detail in details)
                Assert.Equal(detail.TargetQuery, script.Substring((int)detail.QueryRange.Location, (int)detail.QueryRange.Length));
        }

        /// <summary>
        /// The nested comment case counts on TestConnection allowing nested block comments.
        /// BEGIN...END bodies in any letter case count as one statement. A quoted 'BEGIN', a column
        /// named end_time and a quoted 'DELIMITER' are plain text, and a script of only whitespace
        /// gives no statements.
        /// </summary>
        [Theory]
        [InlineData("CREATE FUNCTION f() RETURNS int AS $$ BEGIN RETURN 1; END $$ LANGUAGE plpgsql;\nSELECT f();", 2)]
        [InlineData("/* a; /* b; */ c; */ SELECT 1;", 1)]
        [InlineData("SELECT 'a;b'; SELECT \"c;d\";", 2)]
        [InlineData("CREATE PROCEDURE p AS\nBEGIN\n  SELECT 1;\n  SELECT 2;\nEND;\nSELECT 3;", 2)]
        [InlineData("  \n ", 0)]
        [InlineData("CREATE PROCEDURE p AS\nBEGIN\n  SELECT end_time FROM t;\nEND;\nSELECT 1;\nSELECT 2;", 3)]
        [InlineData("SELECT 'BEGIN';\ncreate procedure p as\nbegin\n  select 1;\n  select 2;\nend;", 2)]
        [InlineData("SELECT 'DELIMITER';\ndelimiter //\nSELECT 1; SELECT 2 //", 2)]
        public void DelimitersInsideBodiesAndCommentsDoNotSplit(string script, int statements)
        {
            Assert.Equal(statements, Split(script).Count);
        }

        [Fact]
        public void TheWordsBetweenAndAfterSplitSymbolsAreTokens()
        {
            string text = "a.bc(d)ef";
            var tokens = new List<string>();
            // Each split symbol comes out as a one-character token of its own, and the runs
            // between symbols come out as words. The stop flag is never set, so the whole range is
            // walked.
            new HSWhitespaceTokenizer(text, ".()").EnumerateTokensWithBlock((HSTokenizerToken token, uint index, ref bool stop) =>
                tokens.Add(text.Substring((int)token.Range.Location, (int)token.Range.Length)), new NSRange(0, text.Length));

            Assert.Equal(new[] { "a", ".", "bc", "(", "d", ")", "ef" }, tokens);
        }
    }
}
