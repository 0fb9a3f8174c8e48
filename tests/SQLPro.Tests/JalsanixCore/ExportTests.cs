using System.Collections.Generic;
using System.IO;
using Jalsanix.Core.Exporting;
using Xunit;

namespace SQLPro.Tests.JalsanixCore
{
    public class ExportTests
    {
        [Fact]
        public void CsvExportWritesHeaderNullsAndQuotedCells()
        {
            string path = Path.GetTempFileName();
            try
            {
                new CSVExporter().ExportToFile(path, ",", '"',
                    new List<object[]> { new object[] { 1, "a,b", null } }, new[] { "id", "name", "note" });

                Assert.Equal(new[] { "id,name,note", "1,\"a,b\",NULL" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
