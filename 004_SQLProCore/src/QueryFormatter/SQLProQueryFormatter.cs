using Jalsanix.Core.Extensions;
using Jurassic;
using Jurassic.Library;
using SQLPro.Core.Business;
using SQLPro.Core.Preferences;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace SQLPro.Core.QueryFormatter
{
    public static class SQLProQueryFormatter
    {
        public static string PrettyPrintQuery(string targetQuery, SQLProQueryFormatterSettings settings)
        {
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

            if (null == settings || null == settings.dbc)
            {
                return formattedQuery;
            }

            return targetQuery;
        }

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

        private static string JSPrettyPrintQuery(string targetQuery)
        {
            var engine = new ScriptEngine();

            engine.SetGlobalValue("window", engine.Global);
            engine.SetGlobalValue("global", engine.Global);

            engine.Execute(SQLProQueryFormatter.ReadResource("SQLProJSQueryFormatterUtils.js"));
            var data = ReadResource("SQLProJSQueryFormatter.js");
            engine.Execute(data);

            engine.SetGlobalValue("input", targetQuery);

            engine.Evaluate("var result = formatQuery(input);");

            string test = engine.GetGlobalValue<string>("result");
            return test;
        }
    }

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
