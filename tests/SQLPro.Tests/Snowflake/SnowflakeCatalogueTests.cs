/*
 * Checks the Snowflake part's embedded catalogue and assets. Each query title must resolve through
 * SnowflakeSystemDatabaseQueries.QueryByTitle to SQL that holds the placeholder its caller fills
 * and a column its caller reads. The column query's select list must put name, type and default
 * where positional readers look. The keyword list, function list and highlighting definition
 * embedded beside SnowflakeClient must load and parse. Every test builds its own objects, so the
 * tests do not depend on one another or on their order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Newtonsoft.Json.Linq;
using SQLPro.SnowflakeCore.Business;
using Xunit;

namespace SQLPro.Tests.Snowflake
{
    public class SnowflakeCatalogueTests
    {
        // Each title the part asks for, with the placeholder its caller fills and a column name the
        // caller reads back by name.
        [Theory]
        [InlineData("ColumnsForTable", "{ESCAPED_TABLE_PATH}", "\"primary key\"")]
        [InlineData("DatabaseTree_ListTables", "{SCHEMA_CLAUSE}", "TABLE_NAME")]
        [InlineData("List_ForeignKeysForTable", "{TABLE_NAME}", "REFERENCED_COLUMN_NAME")]
        [InlineData("DatabaseTree_ListSchemas", null, "SCHEMA_NAME")]
        [InlineData("DatabaseTree_ServerVersion", null, "CURRENT_VERSION()")]
        [InlineData("General_ListDatabases", null, "SHOW DATABASES")]
        [InlineData("List_EntriesForAutocomplete", null, "COLUMN_NAME")]
        [InlineData("List_ProceduresInDatabase", null, "PROCEDURE_DEFINITION")]
        [InlineData("List_ViewsInDatabase", null, "VIEW_DEFINITION")]
        [InlineData("iOS_DatabaseTree_ListViews_NonSystem", null, "TABLE_NAME")]
        public void EveryTitleResolvesToSql(string title, string placeholder, string column)
        {
            // The constructor is given null because only the SQL text that QueryByTitle returns is
            // inspected.
            string sql = new SnowflakeSystemDatabaseQueries(null).QueryByTitle(title);

            if (placeholder != null)
            {
                Assert.Contains(placeholder, sql);
            }
            // Assert.Contains on strings is a plain substring test, so the column passes wherever
            // its name appears in the SQL, not only in the select list.
            Assert.Contains(column, sql);
        }

        // The edit-row helper reads the column name, type and default by position (0, 1, 7), the
        // tree by name: both must meet the same columns.
        [Fact]
        public void ColumnsForTableReturnsTheDefaultEighth()
        {
            string sql = new SnowflakeSystemDatabaseQueries(null).QueryByTitle("ColumnsForTable");
            // Takes the text between the first "SELECT" (6 characters) and the first "FROM TABLE".
            // For example, "SELECT a AS \"name\", b AS \"type\" FROM TABLE(x)" leaves " a AS
            // \"name\", b AS \"type\" ".
            string select = sql.Substring(sql.IndexOf("SELECT") + 6, sql.IndexOf("FROM TABLE") - sql.IndexOf("SELECT") - 6);
            // Each comma-separated item is trimmed and its last space-separated word kept, so "a
            // AS \"name\"" yields "\"name\"", the alias a reader sees.
            string[] columns = select.Split(',').Select(c => c.Trim().Split(' ').Last()).ToArray();

            Assert.Equal(new[] { "\"name\"", "\"type\"" }, columns.Take(2));
            // Index 7 needs at least eight items in the select list; with fewer, this line throws
            // instead of failing the assertion.
            Assert.Equal("\"default\"", columns[7]);
        }

        [Fact]
        public void KeywordAndFunctionListsLoad()
        {
            var assembly = typeof(SnowflakeClient).Assembly;
            // GetManifestResourceStream returns null for a name not embedded, and StreamReader
            // then throws, so a renamed asset fails here.
            using (var keywords = new StreamReader(assembly.GetManifestResourceStream("SQLPro.SnowflakeCore.Assets.SnowflakeKeywords.json")))
            using (var functions = new StreamReader(assembly.GetManifestResourceStream("SQLPro.SnowflakeCore.Assets.SnowflakeFunctions.json")))
            {
                Assert.Contains("WAREHOUSE", JArray.Parse(keywords.ReadToEnd()).ToObject<string[]>());
                // The keyword file is a JSON array of strings, while the function file is an
                // object whose property names are the function names.
                Assert.Contains("CURRENT_WAREHOUSE", JObject.Parse(functions.ReadToEnd()).Properties().Select(p => p.Name));
            }
        }

        [Fact]
        public void HighlighterLoadsAndMarksKeywords()
        {
            using (var stream = typeof(SnowflakeClient).Assembly.GetManifestResourceStream("SQLPro.SnowflakeCore.Assets.AvalonEditSnowflake.xshd"))
            {
                // The XSHD is loaded into an XDocument and read back through an XmlReader; the
                // null resolver means the definition cannot reference other highlighting
                // definitions.
                var definition = HighlightingLoader.Load(XDocument.Load(stream).CreateReader(), null);

                // Matching "select 1" but not "selected" shows the keyword rule stops at a word
                // boundary instead of matching a prefix.
                Assert.Contains(definition.MainRuleSet.Rules, rule => rule.Regex.IsMatch("select 1") && !rule.Regex.IsMatch("selected"));
            }
        }
    }
}
