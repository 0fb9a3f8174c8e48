/*
 * Splits a script into its statements with the engine's tokenizer options, so delimiters inside
 * strings, comments and BEGIN ... END blocks do not split. Each statement is handed over trimmed,
 * with its range in the script and the line it starts on; statements of whitespace alone are left
 * out.
 */
using System;
using System.Collections.Generic;
using Jalsanix.Core.Extensions;
using Jalsanix.Core.MacOSCompatibility;
using SQLPro.Core.Highlighting.Tokenizer;

namespace SQLPro.Core.Business
{
    public class HSQuerySplitter
    {
        public delegate void QueryDetailsCompletionBlock(IList<HSQueryDetails> queryDetails);

        private SQLMetaDataTokenizerOptions tokenizerOptions;
        private QueryDetailsCompletionBlock completionBlock;

        public HSQuerySplitter(SQLMetaDataTokenizerOptions tokenizerOptions, QueryDetailsCompletionBlock completionBlock)
        {
            this.tokenizerOptions = tokenizerOptions;
            this.completionBlock = completionBlock;
        }

        /// <summary>
        /// Splits the script and calls the completion block with its statements.
        /// </summary>
        public void SplitQuery(string query)
        {
            List<HSQueryDetails> queryDetails = new List<HSQueryDetails>();
            query = query ?? string.Empty;

            bool cancelled = false;
            List<string> queries = SQLHighlighter.SplitQueriesBySemiQuote(query, this.tokenizerOptions, ref cancelled);

            int searchLocation = 0;
            // Lines before the current statement, counted on from the previous one.
            uint lineNumber = 0;
            int countedUpTo = 0;
            foreach (string splitQuery in queries)
            {
                int location = query.IndexOf(splitQuery, searchLocation, StringComparison.Ordinal);
                if (-1 == location)
                    continue;

                searchLocation = location + splitQuery.Length;

                string targetQuery = splitQuery.Trim();
                if (0 == targetQuery.Length)
                    continue;

                location += splitQuery.IndexOf(targetQuery, StringComparison.Ordinal);
                lineNumber += query.Substring(countedUpTo, location - countedUpTo).InstancesOfCharacter('\n');
                countedUpTo = location;

                queryDetails.Add(new HSQueryDetails()
                {
                    TargetQuery = targetQuery,
                    QueryRange = new NSRange(location, targetQuery.Length),
                    LineNumberOffset = lineNumber
                });
            }

            this.completionBlock?.Invoke(queryDetails);
        }
    }
}
