using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLPro.Resources;
using Xunit;

namespace SQLPro.Tests.JalsanixCore
{
    public class KeywordTests
    {
        // SQLProKeywordHelper reads through ResourceHelper, whose stream lookup needs WPF; the
        // embedded list it finds by suffix is read here the same way and parsed as it parses it.
        [Fact]
        public void DefaultKeywordListIsEmbeddedAsAJsonArray()
        {
            var assembly = typeof(SQLProKeywordHelper).Assembly;
            string name = assembly.GetManifestResourceNames().Single(n => n.ToLower().EndsWith("sqlprokeywords.json"));
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                string[] keywords = JArray.Parse(reader.ReadToEnd()).ToObject<string[]>();
                Assert.Contains("SELECT", keywords);
            }
        }
    }
}
