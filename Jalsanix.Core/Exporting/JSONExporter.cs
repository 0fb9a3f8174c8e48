/*
 * Writes rows as an indented JSON array with one object per row, using the headers as property
 * names. A null cell becomes an absent property, and a row whose checked cells are all null
 * produces no object. The array can therefore have fewer elements than the input.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jalsanix.Core.Exporting
{
    public class JSONExporter
    {
        public void ExportToFile(string targetPath, IList<object[]> data, string[] headers)
        {
            using (TextWriter textWriter = new StreamWriter(targetPath))
            using (JsonWriter jsonWriter = new JsonTextWriter(textWriter))
            {
                jsonWriter.Formatting = Formatting.Indented;
                jsonWriter.WriteStartArray();
                for (int index = 0; index < data.Count; index++)
                {
                    bool allValuesNull = true;
                    // Only the first headers.Count() cells of a row are read, so cells beyond the
                    // headers are ignored, and a row shorter than the headers throws
                    // IndexOutOfRangeException.
                    for (int i = 0; i < headers.Count() && allValuesNull; i++)
                    {
                        if (data[index][i] != null)
                            allValuesNull = false;
                    }

                    // Ignore this row if all values are null
                    if (allValuesNull)
                        continue;

                    jsonWriter.WriteStartObject();
                    // Omitting nulls means objects in one array may carry different property sets.
                    for (int i = 0; i < headers.Count(); i++)
                    {
                        // Only include the field if it has a value; as it would be null otherwise
                        if (data[index][i] != null)
                        {
                            jsonWriter.WritePropertyName(headers[i]);
                            jsonWriter.WriteValue(data[index][i]);
                        }
                    }
                    jsonWriter.WriteEndObject();
                }

                jsonWriter.WriteEndArray();
            }
        }

    }
}
