/*
 * Formats a SQL string in two passes. First, an embedded JavaScript formatter run in the Jurassic
 * engine lays out the text, and trailing whitespace is removed from each line. Then, if the
 * settings carry a connection and at least one of the keyword, function or table-and-column sets
 * is non-empty, the text is tokenized for that connection. Words in plain SQL tokens are recased
 * or replaced according to their set's action. SQLProQueryFormatterSettings carries those sets,
 * their actions and the connection.
 */
using Jalsanix.Core.Extensions;
using Jalsanix.Core.MacOSCompatibility;
using Jurassic;
using Jurassic.Library;
using SQLPro.Core.Business;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.Preferences;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;

namespace SQLPro.Core.QueryFormatter
{
    public static class SQLProQueryFormatter
    {
        public static string PrettyPrintQuery(string targetQuery, SQLProQueryFormatterSettings settings)
        {
            // Null, empty or whitespace-only input is returned unchanged, without starting the
            // script engine.
            if (string.IsNullOrWhiteSpace(targetQuery))
                return targetQuery;

            string formattedQuery = JSPrettyPrintQuery(targetQuery);

            formattedQuery = StringExtension.RemoveWhitespaceFromEndOfLines(formattedQuery);

            // If we don't have any keywords, functions, or tabels and columns
            // we've finished here.
            if (settings != null && 0 == settings.Keywords.Count
                && 0 == settings.Functions.Count
                && 0 == settings.TablesAndColumns.Count)
            {
                return formattedQuery;
            }

            // Null settings get past the previous check and are caught here. Without a connection
            // no tokenizer can be built, so the JavaScript output is returned as is.
            if (null == settings || null == settings.dbc)
            {
                return formattedQuery;
            }

            return ApplyFormatterActions(formattedQuery, settings);
        }

        /// <summary>
        /// Rewrites each word outside strings, quoted names and comments by the action of the set
        /// it belongs to: keywords first, then functions, then tables and columns. Matching the
        /// sets ignores case; "Match database" writes the word as the set holds it.
        /// </summary>
        private static string ApplyFormatterActions(string query, SQLProQueryFormatterSettings settings)
        {
            // Order matters here: a word found in several sets takes the first set's action, so
            // keywords win over functions, and functions win over tables and columns.
            var wordSets = new[]
            {
                (Words: WordLookup(settings.Keywords), Action: settings.KeywordAction),
                (Words: WordLookup(settings.Functions), Action: settings.FunctionAction),
                (Words: WordLookup(settings.TablesAndColumns), Action: settings.TablesAndColumnsAction)
            };

            var result = new StringBuilder();
            // copiedTo marks how much of query is already in result; the text between rewritten
            // words is copied verbatim in chunks.
            int copiedTo = 0;

            var tokenizer = new SQLMetadataTokenizer(query, settings.dbc.CreatePreParserOptions());
            tokenizer.EnumerateTokensWithBlock((HSTokenizerToken token, uint index, ref bool stop) =>
            {
                // Only tokens in the unknown parsing state are rewritten; tokens in any other
                // state are copied through unchanged.
                if ((uint)SQLParsingState.SQLParsingStateUnknown != token.Type)
                    return;

                // Example: token text "select name from t", with "SELECT" and "FROM" in Keywords
                // and KeywordAction set to Uppercase, becomes "SELECT name FROM t". Words found in
                // no set are left as typed.
                foreach (Match word in wordRegex.Matches(query.Substring((int)token.Range.Location, (int)token.Range.Length)))
                {
                    var wordSet = wordSets.FirstOrDefault(set => set.Words.ContainsKey(word.Value));
                    // A word found in no set gives the default tuple, whose Words is null.
                    if (null == wordSet.Words)
                        continue;

                    string replacement = word.Value;
                    switch (wordSet.Action)
                    {
                        case SQLProQueryFormatterAction.SQLProQueryFormatterActionUppercase:
                            replacement = word.Value.ToUpperInvariant();
                            break;
                        case SQLProQueryFormatterAction.SQLProQueryFormatterActionLowercase:
                            replacement = word.Value.ToLowerInvariant();
                            break;
                        case SQLProQueryFormatterAction.SQLProQueryFormatterActionReplaceFromDatabase:
                            replacement = wordSet.Words[word.Value];
                            break;
                    }

                    // Match indexes are relative to the token text, so the token's start is added
                    // to get the position in query.
                    int location = (int)token.Range.Location + word.Index;
                    result.Append(query, copiedTo, location - copiedTo);
                    result.Append(replacement);
                    copiedTo = location + word.Length;
                }
            }, new NSRange(0, query.Length));

            // Copies the tail after the last rewritten word, or the whole query when nothing was
            // rewritten.
            result.Append(query, copiedTo, query.Length - copiedTo);
            return result.ToString();
        }

        /// <summary>
        /// A word starts with a letter or underscore and continues with letters, digits,
        /// underscores or dollar signs; dots, quotes and other symbols end a word.
        /// </summary>
        private static readonly Regex wordRegex = new Regex(@"[\p{L}_][\p{L}\p{N}_$]*");

        /// <summary>
        /// Keys compare without regard to case. The first spelling met for a word is kept, and null
        /// or empty entries are skipped.
        /// </summary>
        private static Dictionary<string, string> WordLookup(IEnumerable<string> words)
        {
            var lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string word in words.Where(w => !string.IsNullOrEmpty(w)))
            {
                if (!lookup.ContainsKey(word))
                    lookup[word] = word;
            }
            return lookup;
        }

        /// <summary>
        /// Names starting with SQLProQueryFormatter are used as full resource names. Any other name
        /// must match the end of exactly one embedded resource name, or Single throws.
        /// </summary>
        private static string ReadResource(string name)
        {
            // get the currently executing assembly
            var assembly = Assembly.GetExecutingAssembly();

            // find the single resource name ending with the given name
            var resourceName = name;
            if (false == name.StartsWith("SQLProQueryFormatter"))
            {
                resourceName = assembly
                .GetManifestResourceNames()
                .Single(str => str.EndsWith(name));
            }

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A new engine is created on every call. window and global are aliased to the global
        /// object, then the utility script and the formatter script run in that order. Those
        /// scripts must define formatQuery, and its result is read back as a string.
        /// </summary>
        private static string JSPrettyPrintQuery(string targetQuery)
        {
            var engine = new ScriptEngine();

            engine.SetGlobalValue("window", engine.Global);
            engine.SetGlobalValue("global", engine.Global);

            engine.Execute(SQLProQueryFormatter.ReadResource("SQLProJSQueryFormatterUtils.js"));
            engine.Execute(ReadResource("SQLProJSQueryFormatter.js"));

            engine.SetGlobalValue("input", targetQuery);

            engine.Evaluate("var result = formatQuery(input);");

            return engine.GetGlobalValue<string>("result");
        }
    }

    /// <summary>
    /// Keywords, Functions and TablesAndColumns start empty. An action only takes effect when its
    /// set has entries and dbc is set.
    /// </summary>
    public class SQLProQueryFormatterSettings
    {
        public SQLProQueryFormatterSettings()
        {
            this.Keywords = new SortedSet<string>();
            this.Functions = new SortedSet<string>();
            this.TablesAndColumns = new SortedSet<string>();
        }

        public SortedSet<string> Keywords;
        public SQLProQueryFormatterAction KeywordAction;

        public SortedSet<string> Functions;
        public SQLProQueryFormatterAction FunctionAction;

        public SortedSet<string> TablesAndColumns;
        public SQLProQueryFormatterAction TablesAndColumnsAction;

        public string TabString;

        public SQLProDBC dbc;
    }
}
