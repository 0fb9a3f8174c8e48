using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalsanix.Core.AvalonEdit;
using Xunit;

namespace SQLPro.Tests.Editor
{
    public class EditorHighlightingTests
    {
        // The result grid's text editor finds the JSON definition by its name's ending among the
        // embedded resources (through ResourceHelper, whose stream lookup needs WPF), loads and
        // registers it, and looks it up by name from then on.
        [Fact]
        public void JsonCellEditorDefinitionLoadsRegistersAndColoursJson()
        {
            Assembly assembly = Assembly.Load("SQLPro.Core");
            string name = assembly.GetManifestResourceNames().Single(n => n.ToLower().EndsWith("avaloneditsqlprojson.xshd"));
            IHighlightingDefinition definition;
            using (Stream s = assembly.GetManifestResourceStream(name))
            {
                definition = HighlightingLoader.Load(XDocument.Load(s).CreateReader(), HighlightingManager.Instance);
            }
            HighlightingManager.Instance.RegisterHighlighting("AvalonEditSQLProJson", new string[] { ".json" }, definition);

            Assert.Same(definition, HighlightingManager.Instance.GetDefinition("AvalonEditSQLProJson"));
            Assert.Equal("Keywords", ColourOf(definition, "true"));
            Assert.Equal("Keywords", ColourOf(definition, "null"));
            Assert.Null(ColourOf(definition, "nullable"));
            Assert.Equal("NumberLiteral", ColourOf(definition, "-12.5e3"));
            Assert.Equal("Punctuation", ColourOf(definition, "{"));
            // QueryTextEditor.UpdateTheme recolours the named colours; the rules hold the same ones.
            Assert.Same(definition.NamedHighlightingColors.Single(c => c.Name == "Keywords"),
                definition.MainRuleSet.Rules.Single(r => r.Regex.IsMatch("false")).Color);
            HighlightingSpan stringSpan = definition.MainRuleSet.Spans.Single();
            Assert.Equal("String", stringSpan.SpanColor.Name);
            Assert.Matches(stringSpan.StartExpression, "\"");
        }

        // The editor's own rules colour the schema, column and keyword names of the connection.
        // Their constructors take colours from the current theme, which needs Windows fonts, so
        // the rules are made here without them.
        [Theory]
        [InlineData(typeof(SchemaHighlightingRule))]
        [InlineData(typeof(ColumnHighlightingRule))]
        [InlineData(typeof(KeywordHighlightingRule))]
        public void NameRulesMatchWholeNamesEvenWithPatternCharacters(System.Type ruleType)
        {
            HighlightingRule rule = (HighlightingRule)RuntimeHelpers.GetUninitializedObject(ruleType);
            string[] names = { "sales", "order(2)", "a+b" };
            switch (rule)
            {
                case SchemaHighlightingRule schema: schema.SetSchemas(names); break;
                case ColumnHighlightingRule column: column.SetColumnNames(names); break;
                case KeywordHighlightingRule keyword: keyword.SetKeywords(names); break;
            }

            Assert.Equal(new[] { "SALES", "order(2)", "a+b" },
                rule.Regex.Matches("select SALES.x, order(2), a+b, aab, salesman from t").Select(m => m.Value));
        }

        // The table rule takes a name after a space or a dot, and names may hold pattern characters.
        [Fact]
        public void TableRuleMatchesNamesWithPatternCharacters()
        {
            var rule = (TableHighlightingRule)RuntimeHelpers.GetUninitializedObject(typeof(TableHighlightingRule));
            rule.SetTableNames(new[] { "order(2)", "a+b", "[t" });

            Assert.Equal(new[] { "order(2)", "a+b", "[t" },
                rule.Regex.Matches("select * from dbo.order(2) join a+b join [t; aab").Select(m => m.Value.Trim().TrimStart('.')));
        }

        private static string ColourOf(IHighlightingDefinition definition, string text)
        {
            return definition.MainRuleSet.Rules
                .FirstOrDefault(r => r.Regex.Match(text) is var m && m.Success && m.Value == text)?.Color.Name;
        }
    }
}
