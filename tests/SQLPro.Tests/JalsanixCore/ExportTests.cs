/*
 * Round-trips rows through the CSV, JSON and XML exporters and their importers, one temporary file
 * per test. xUnit makes a new instance, and so a new file, for each test, and Dispose deletes it.
 * The tests fix how nulls and delimiters are written and that the importers read from a path or a
 * TextReader. They also check that importers accept keys in any letter case and nested values, and
 * that they throw on malformed input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CsvHelper;
using Jalsanix.Core.Exporting;
using Jalsanix.Core.Importing;
using Xunit;

namespace SQLPro.Tests.JalsanixCore
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName already creates an empty file, so each exporter writes over an existing
        /// file.
        /// </summary>
        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void CsvExportWritesHeaderNullsAndQuotedCellsThatImportReadsBack()
        {
            new CSVExporter().ExportToFile(path, ",", '"',
                new List<object[]> { new object[] { 1, "a,b", null } }, new[] { "id", "name", "note" });

            // The cell holding a comma is wrapped in the given quote character, and null is
            // written as the text NULL. The importer gives that back as the string "NULL", not as
            // null.
            Assert.Equal(new[] { "id,name,note", "1,\"a,b\",NULL" }, File.ReadAllLines(path));
            Assert.Equal(new[] { new[] { "id", "name", "note" }, new[] { "1", "a,b", "NULL" } },
                new CSVImporter().ReadCSVFile(path, null));
        }

        [Fact]
        public void JsonExportLeavesOutNullsAndEmptyRowsAndImportReadsBack()
        {
            // The all-null middle row is expected to disappear. Within the other rows, a missing
            // value comes back from the importer as null.
            new JSONExporter().ExportToFile(path,
                new List<object[]> { new object[] { 1, "a", null }, new object[] { null, null, null }, new object[] { 2, null, "x" } },
                new[] { "id", "name", "note" });

            var rows = new JsonImporter().ReadJsonFile(out string[] columns, path, null);

            Assert.Equal(new[] { "id", "name", "note" }, columns);
            Assert.Equal(new[] { new[] { "1", "a", null }, new[] { "2", null, "x" } }, rows);
        }

        [Fact]
        public void XmlExportEncodesHeadersAndImportDecodesThem()
        {
            // The header "first name" contains a space, which the XML round trip must encode and
            // decode back to the same name; "a & b" tests the same for a value with markup.
            new XMLExporter().ExportToFile(path,
                new List<object[]> { new object[] { 1, "a & b" }, new object[] { 2, null } }, new[] { "id", "first name" });

            var rows = new XMLImporter().ReadXMLFile(out string[] columns, path, null);

            Assert.Equal(new[] { "id", "first name" }, columns);
            Assert.Equal(new[] { new[] { "1", "a & b" }, new[] { "2", null } }, rows);
        }

        // Rows may spell a key in other letters' case or hold nested values; XML may hold comments.
        [Fact]
        public void ImportersReadKeysInAnyCaseNestedValuesAndSkipComments()
        {
            var json = new JsonImporter().ReadJsonFile(out string[] jsonColumns,
                new StringReader("[{\"id\": 1, \"tags\": [\"a\"]}, {\"ID\": 2, \"tags\": {\"b\": null}}]"), null);
            var xml = new XMLImporter().ReadXMLFile(out string[] xmlColumns,
                new StringReader("<rows><!-- made by hand --><row id=\"1\"/> <row ID=\"2\"/></rows>"), null);

            // Columns keep the first spelling seen, so the second row's "ID" fills the id column.
            // Nested arrays and objects come back as compact JSON text.
            Assert.Equal(new[] { "id", "tags" }, jsonColumns);
            Assert.Equal(new[] { new[] { "1", "[\"a\"]" }, new[] { "2", "{\"b\":null}" } }, json);
            // The comment and the whitespace between rows are skipped, not read as rows or
            // columns.
            Assert.Equal(new[] { "id" }, xmlColumns);
            Assert.Equal(new[] { new[] { "1" }, new[] { "2" } }, xml);
        }

        [Fact]
        public void ImportersRefuseMalformedFiles()
        {
            // Assert.Throws needs the exact type, so the JSON case must throw a plain Exception
            // for an object given where an array is expected. The CSV case has a quote inside an
            // unquoted field, and the XML case has an element that is never closed.
            Assert.Throws<BadDataException>(() => new CSVImporter().ReadCSVFile(new StringReader("id,name\n1,a\"b\"c\n"), null));
            Assert.Throws<Exception>(() => new JsonImporter().ReadJsonFile(out _, new StringReader("{\"id\": 1}"), null));
            Assert.Throws<XmlException>(() => new XMLImporter().ReadXMLFile(out _, new StringReader("<rows><row id=\"1\"></rows>"), null));
        }
    }
}
