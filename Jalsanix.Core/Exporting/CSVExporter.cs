/*
 * Writes rows of objects to a delimited text file through CsvHelper, with the delimiter and quote
 * character chosen by the caller and an optional header line first. Each row becomes one record in
 * the order given. Null cells are written as the text NULL, and other values use their own
 * ToString output.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace Jalsanix.Core.Exporting
{
    public class CSVExporter
    {
        public void ExportToFile(string targetPath, string delimiter, char quote, IList<object[]> data, IEnumerable<string> headers = null)
        {
            CsvConfiguration csvConfiguration = new CsvConfiguration(CultureInfo.CurrentCulture)
            {
                AllowComments = false,
                HasHeaderRecord = headers != null,
                Delimiter = delimiter,
                Quote = quote,
            };

            // CreateText replaces any existing file at the path.
            using (TextWriter textWriter = File.CreateText(targetPath))
            using (CsvWriter csv = new CsvWriter(textWriter, csvConfiguration))
            {
                if (headers != null)
                {
                    foreach (string header in headers)
                    {
                        csv.WriteField(header);
                    }

                    csv.NextRecord();
                }

                foreach (object[] row in data)
                {
                    foreach (object cell in row)
                    {
                        // A null cell and a string cell holding "NULL" produce identical output.
                        if (cell == null)
                            csv.WriteField("NULL");
                        else if (cell is string)
                            csv.WriteField(cell);
                        else
                        {
                            // ToString follows the current culture, so 1.5 may be written as "1,5"
                            // in some locales. The delimiter should differ from that decimal
                            // separator.
                            csv.WriteField(cell.ToString());
                        }

                    }

                    csv.NextRecord();
                }
            }
        }
    }
}
