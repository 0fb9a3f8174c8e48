using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace Jalsanix.Core.Exporting
{
    public class XMLExporter
    {
        /// <summary>
        /// Builds the whole XML document in memory as a rows element of row children, with each
        /// non-null cell as an attribute named after its header. The text is then written to the
        /// file in one step, replacing any existing file.
        /// </summary>
        public void ExportToFile(string targetPath, IList<object[]> data, string[] unescapedHeaders)
        {
            // EncodeName makes each header a valid XML name, so "first name" becomes
            // "first_x0020_name". Two headers that encode to the same name make the second Add
            // throw, because an element cannot hold duplicate attributes.
            var escapedHeaders = unescapedHeaders.Select(uh => XmlConvert.EncodeName(uh)).ToArray();
            XElement xRoot = new XElement("rows");
            foreach (object[] row in data)
            {
                XElement xRow = new XElement("row");
                xRoot.Add(xRow);

                for (int ordinal = 0; ordinal < escapedHeaders.Count(); ordinal++)
                {
                    object cell = row[ordinal];
                    // A null cell is left out instead of written as an empty attribute, so an
                    // all-null row becomes an empty row element.
                    if (cell != null)
                    {
                        xRow.Add(new XAttribute(escapedHeaders[ordinal], cell));
                    }
                }
            }

            string xml = xRoot.ToString(SaveOptions.None);
            File.WriteAllText(targetPath, xml);
        }
    }

}
