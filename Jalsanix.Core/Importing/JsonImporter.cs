/*
 * Turns a JSON array of objects into a table of string rows in two passes over the same parsed
 * array. The first pass collects the union of property names across all objects, in first-seen
 * order. The second pass builds one row per object, with exactly one cell per collected column.
 * The whole input is read into memory before parsing, and the column list is handed back through
 * the out parameter.
 */
namespace Jalsanix.Core.Importing
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class JsonImporter
    {
        public delegate void JsonReadProgress(double progress);

        public IList<string[]> ReadJsonFile(out string[] columnNames, string jsonFile, JsonReadProgress readProgressBlock)
        {
            using (TextReader textReader = File.OpenText(jsonFile))
            {
                return ReadJsonFile(out columnNames, textReader, readProgressBlock);
            }
        }

        public IList<string[]> ReadJsonFile(out string[] outColumnNames, TextReader textReader, JsonReadProgress readProgressBlock)
        {
            var resultSetRows = new List<string[]>();
            string fileContents = textReader.ReadToEnd();

            List<string> columnNames = new List<string>();

            // So first, we need handling for each row.
            // Each row can have custom headers..
            // So first we build up our headers based on the rows themselves.
            var results = JsonConvert.DeserializeObject(fileContents);
            // Any other root, such as a single object or a scalar, is rejected before any columns
            // are collected.
            if (!(results is JArray))
            {
                throw new Exception("JSON file must contain an array of content.");
            }
            var jArray = results as JArray;
            foreach (var jToken in jArray.Children())
            {
                // An array element that is not an object, such as a number or a nested array,
                // makes this cast throw an InvalidCastException.
                var jsonObject = (JObject)jToken;

                foreach (var property in jsonObject.Properties())
                {
                    // Names are compared case-insensitively and the first spelling seen is kept.
                    // For example, [{"a":1},{"A":2,"b":{"x":1}}] yields the columns a and b.
                    var existing = columnNames.Where(c => c.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
                    if (0 == existing.Count())
                    {
                        columnNames.Add(property.Name);
                    }
                }
            }

            // Now that we have our headers, iterate the column names
            // Then we need to seek each column from our row.
            foreach (JObject jObject in jArray.Children())
            {
                // Create a column entry for each header
                var result = new List<string>(columnNames.Count);

                for (int columnNameIndex = 0; columnNameIndex < columnNames.Count(); columnNameIndex++)
                {
                    string headerName = columnNames[columnNameIndex];
                    // Because this lookup also ignores case, "A" in the second object above fills
                    // column "a". A missing property leaves a null cell, so that example gives the
                    // rows ["1", null] and ["2", "{\"x\":1}"].
                    var propertyValue = jObject.Property(headerName, StringComparison.OrdinalIgnoreCase);
                    if (null == propertyValue)
                        result.Add(null);
                    else
                        result.Add(propertyValue.Value is JValue ? propertyValue.Value.ToObject<string>() : propertyValue.Value.ToString(Formatting.None));
                }

                resultSetRows.Add(result.ToArray());
            }

            outColumnNames = columnNames.ToArray();
            return resultSetRows;
        }
    }
}
