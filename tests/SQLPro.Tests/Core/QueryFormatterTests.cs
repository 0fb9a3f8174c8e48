/*
 * Pins the exact output of PrettyPrintQuery. The first test checks clause layout with tab
 * indentation. The second checks that prefixed strings, multi-character operators, parameters and
 * exponents stay whole. The third checks the case changes that a settings object applies to
 * keywords, functions and table or column names. With null settings, words keep the case they were
 * written in.
 */
using System.Text.RegularExpressions;
using SQLPro.Core.Preferences;
using SQLPro.Core.QueryFormatter;
using Xunit;

namespace SQLPro.Tests.Core
{
    public class QueryFormatterTests
    {
        [Fact]
        public void ClausesGoOnTheirOwnLinesAndTheirContentIsIndented()
        {
            string formatted = SQLProQueryFormatter.PrettyPrintQuery(
                "select a, count(*) from t join u on t.id = u.id where a between 1 and 2 and b in (select c from v) group by a; delete from t", null);

            // Each clause keyword stands alone on its line, and its content is indented one tab
            // deeper. The "and" of "between 1 and 2" stays on its line, while the next "and"
            // starts a new one. The subquery inside "in (" is indented two tabs, and its closing
            // parenthesis returns to the depth of that "and". A semicolon ends a statement, with a
            // blank line before the next statement.
            Assert.Equal(
                "select\n\ta,\n\tcount(*)\nfrom\n\tt\njoin\n\tu on t.id = u.id\nwhere\n\ta between 1 and 2\n\tand b in (\n\t\tselect\n\t\t\tc\n\t\tfrom\n\t\t\tv\n\t)\ngroup by\n\ta;\n\ndelete from\n\tt",
                formatted);
        }

        [Fact]
        public void PrefixedLiteralsAndOperatorsKeepTheirCharactersTogether()
        {
            string query = "select id,data->>'name',tags @> '{a}',make_interval(days => 3),1e-5,2E+3 from lib.book where title like N'D%' and id>=1 and id=@id and id=##g.id and x <> E'\\n' order by 2";

            string formatted = SQLProQueryFormatter.PrettyPrintQuery(query, null);

            Assert.Contains("N'D%'", formatted);
            Assert.Contains("= @id", formatted);
            Assert.Contains("= ##g.id", formatted);
            Assert.Contains("1e-5", formatted);
            Assert.Contains("2E+3", formatted);
            // Removing all whitespace from both strings must leave them equal, so formatting may
            // only add or move whitespace and never change, drop or reorder a character.
            Assert.Equal(Regex.Replace(query, @"\s", ""), Regex.Replace(formatted, @"\s", ""));
            // Each of these strings would appear if "->>", "@>" or "=>" were split apart.
            Assert.DoesNotContain("- >", formatted);
            Assert.DoesNotContain("@ >", formatted);
            Assert.DoesNotContain("= >", formatted);
        }

        [Fact]
        public void EachWordSetGetsItsActionOutsideStringsAndComments()
        {
            var settings = new SQLProQueryFormatterSettings()
            {
                KeywordAction = SQLProQueryFormatterAction.SQLProQueryFormatterActionUppercase,
                FunctionAction = SQLProQueryFormatterAction.SQLProQueryFormatterActionLowercase,
                TablesAndColumnsAction = SQLProQueryFormatterAction.SQLProQueryFormatterActionReplaceFromDatabase,
                dbc = new TestConnection()
            };
            // The sets are matched regardless of case: the query writes "Select", "customers" and
            // "firstname", yet each is rewritten.
            settings.Keywords.UnionWith(new[] { "select", "from", "where" });
            settings.Functions.Add("UPPER");
            settings.TablesAndColumns.UnionWith(new[] { "Customers", "FirstName" });

            string formatted = SQLProQueryFormatter.PrettyPrintQuery("Select UPPER(firstname) From customers Where firstname = 'select customers' -- from customers", settings);

            // ReplaceFromDatabase swaps each name for its spelling in TablesAndColumns. The quoted
            // string and the text after "--" stay exactly as written.
            Assert.Equal("SELECT\n\tupper(FirstName)\nFROM\n\tCustomers\nWHERE\n\tFirstName = 'select customers' -- from customers", formatted);
        }
    }
}
