/*
 * Loads SQL keyword and function names for one database type from embedded JSON resources. The
 * static constructor reads a shared default list once. Each instance reads its own keyword array
 * and function object, merges in the defaults, and builds a third list holding both. Every list is
 * de-duplicated with the default, case-sensitive comparer and then sorted ignoring case. The
 * getters return the lists themselves, so a change made by one caller is seen by every later
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Jalsanix.Core.Helpers;

namespace SQLPro.Resources
{
    public class SQLProKeywordHelper
    {
        private static List<string> defaultKeywords = new List<string>();

        private List<string> keywords;
        private List<string> functions;
        private List<string> functionsAndKeywords;

        static SQLProKeywordHelper()
        {
            // Fill our default keywords.
            // Load our SQLPro specific keyword list from our resource.
            using (Stream stream = ResourceHelper.StreamForResourceNamed("SQLProKeywords.json"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string jsonString = reader.ReadToEnd();

                    try
                    {
                        JArray item = JArray.Parse(jsonString);
                        // Distinct is case-sensitive but the sort is not. For example, ["select",
                        // "FROM", "SELECT"] keeps both spellings of select, with FROM first and
                        // the two select spellings next to each other.
                        defaultKeywords.AddRange(item.ToObject<string[]>().Distinct());
                        defaultKeywords.Sort(StringComparer.OrdinalIgnoreCase);
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is rethrown from the static constructor, which makes
                        // every later use of the type fail as well.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shared static list itself, the same instance that each constructor merges
        /// into its keywords.
        /// </summary>
        public static List<string> DefaultKeywords()
        {
            return defaultKeywords;
        }

        public SQLProKeywordHelper(string keywordsResourceName, string functionsResourceName)
        {
            keywords = new List<string>();
            functions = new List<string>();

            // Load our keywords
            using (Stream stream = ResourceHelper.StreamForResourceNamed(keywordsResourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string jsonString = reader.ReadToEnd();

                    try
                    {
                        JArray item = JArray.Parse(jsonString);
                        // Duplicates in this list are removed only after the defaults are added
                        // below.
                        keywords.AddRange(item.ToObject<string[]>());
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }
                }
            }

            // Add in our default keywords. This allows us to get all our common keywords
            this.keywords.AddRange(defaultKeywords);
            // Remove any possible duplicates
            this.keywords = keywords.Distinct().ToList();
            // Sort ignore case
            this.keywords.Sort(StringComparer.OrdinalIgnoreCase);

            // Load our functions
            using (Stream stream = ResourceHelper.StreamForResourceNamed(functionsResourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string jsonString = reader.ReadToEnd();

                    try
                    {
                        // The functions resource is a JSON object; only its property names are
                        // kept, and its values are not read.
                        List<string> functionsNames = JObject.Parse(jsonString).Properties().Select(p => p.Name).ToList();

                        // Remove any possible duplicates
                        this.functions.AddRange(functionsNames.Distinct());

                        // Sort ignore case
                        this.functions.Sort(StringComparer.OrdinalIgnoreCase);
                    }
                    catch (System.Exception ex)
                    {
                        throw;
                    }
                }
            }

            // A name that is both a keyword and a function appears only once here, provided both
            // resources spell it with the same case.
            this.functionsAndKeywords = new List<string>();
            // Both together
            this.functionsAndKeywords.AddRange(this.keywords);
            this.functionsAndKeywords.AddRange(this.functions);

            // Remove any possible duplicates
            this.functionsAndKeywords = this.functionsAndKeywords.Distinct().ToList();

            // Sort ignore case
            this.functionsAndKeywords.Sort(StringComparer.OrdinalIgnoreCase);
        }

        public List<string> Keywords()
        {
            return keywords;
        }

        public List<string> Functions()
        {
            return functions;
        }

        public List<string> FunctionsAndKeywords()
        {
            return functionsAndKeywords;
        }
    }
}
