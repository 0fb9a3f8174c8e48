/*
 * Reads comma-separated text into a list of string arrays, one per record the CsvHelper parser
 * returns, in file order. The path overload opens the file and disposes of it after the rows are
 * read. The reader overload leaves disposal to its caller. Fields split on commas and quote with
 * double quotes, whatever the current culture's list separator is.
 */
namespace Jalsanix.Core.Importing
{
    using System.IO;
    using System.Collections.Generic;
    using CsvHelper;
    using CsvHelper.Configuration;
    using System.Globalization;

    public class CSVImporter
    {
        public delegate void CSVReadProgress(double progress);

        public IList<string[]> ReadCSVFile(string csvFile, CSVReadProgress readProgressBlock)
        {
            using (TextReader textReader = File.OpenText(csvFile))
            {
                return ReadCSVFile(textReader, readProgressBlock);
            }
        }

        public IList<string[]> ReadCSVFile(TextReader textReader, CSVReadProgress readProgressBlock)
        {
            var resultSetRows = new List<string[]>();
            var csvConfiguration = new CsvConfiguration(CultureInfo.CurrentCulture)
            {
                AllowComments = false,
                HasHeaderRecord = true,
                Delimiter = ",",
                Quote = '"',
            };
            CsvParser csvParser = new CsvParser(textReader, csvConfiguration);

            while (csvParser.Read())
            {
                // A null record ends reading, even when Read reported true.
                if (null == csvParser.Record)
                    break;

                resultSetRows.Add(csvParser.Record);
            }

            return resultSetRows;
        }
    }
}
