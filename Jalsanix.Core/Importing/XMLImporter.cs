/*
 * Turns an XML document into a table of string rows, where each child element of the root is a row
 * and each attribute is a column. Child content and text inside a row element are ignored. A first
 * pass gathers attribute names across all rows, and a second pass reads each row's values in that
 * column order. Malformed XML fails at parse time, before any rows are built.
 */
namespace Jalsanix.Core.Importing
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    public class XMLImporter
    {
        public delegate void XMLReadProgress(double progress);

        public IList<string[]> ReadXMLFile(out string[] columnNames, string xmlFile, XMLReadProgress readProgressBlock)
        {
            using (TextReader textReader = File.OpenText(xmlFile))
            {
                return ReadXMLFile(out columnNames, textReader, readProgressBlock);
            }
        }

        public IList<string[]> ReadXMLFile(out string[] outColumnNames, TextReader textReader, XMLReadProgress readProgressBlock)
        {
            var resultSetRows = new List<string[]>();
            
            string fileContents = textReader.ReadToEnd();

            List<string> columnNames = new List<string>();

            // So first, we need handling for each row.
            // Each row can have custom headers..
            // So first we build up our headers based on the rows themselves.
            var xmlDocument = XElement.Parse(fileContents);
            // Only direct children of the root count as rows, so deeper elements never add
            // columns.
            foreach (var xElement in xmlDocument.Elements())
            {
                foreach (var attribute in xElement.Attributes())
                {
                    // Columns are keyed by local name and ignore case. Two attributes that differ
                    // only by namespace or by case share one column, and the first spelling seen
                    // is kept.
                    if (-1 == columnNames.FindIndex(cn => cn.Equals(attribute.Name.LocalName, StringComparison.OrdinalIgnoreCase)))
                    {
                        columnNames.Add(attribute.Name.LocalName);
                    }
                }
            }

            // Now that we have our headers, iterate the column names
            // Then we need to seek each column from our row.
            foreach (XElement node in xmlDocument.Elements())
            {
                var result = new List<string>(columnNames.Count);

                for (int columnNameIndex = 0; columnNameIndex < columnNames.Count; columnNameIndex++)
                {
                    string headerName = columnNames[columnNameIndex];

                    // When a row has several attributes that match the same column, the first one
                    // wins. An absent attribute gives a null cell, not an empty string.
                    var attribute = node.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(headerName, StringComparison.OrdinalIgnoreCase));

                    if (null != attribute)
                    {
                        result.Add(attribute.Value);
                    }
                    else
                    {
                        result.Add(null);
                    }
                }

                resultSetRows.Add(result.ToArray());
            }

            // Names are decoded only for output, while matching above uses the encoded local
            // names. For example, First_x0020_Name is returned as "First Name".
            outColumnNames = columnNames.Select(cn => XmlConvert.DecodeName(cn)).ToArray();
            return resultSetRows;
        }
    }
}
