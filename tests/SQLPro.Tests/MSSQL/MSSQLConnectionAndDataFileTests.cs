using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalsanix.Core.Helpers;
using Newtonsoft.Json.Linq;
using SQLPro.MSSQLCore.Business;
using SQLPro.Tests.Core;
using Xunit;

namespace SQLPro.Tests.MSSQL
{
    // MSSQLDatabaseConnectionDetails registers its highlighter with the WPF editor in its static
    // constructor, so neither it nor anything that creates one (the client, the recent-connection
    // list's DBCs, the query loaders given a connection) runs in this test host.
    public class MSSQLConnectionAndDataFileTests
    {
        private static readonly Assembly Part = typeof(MSSQLEscaper).Assembly;

        private sealed class SavedConnections : MSSQLRecentConnectionHelper
        {
            public string FilePath => Path.Combine(BasePath, ConnectionsFilename);

            public void Save(IEnumerable<MSSQLConnectionDetails> connections) => SaveDBCs(connections, ConnectionsFilename);

            public IEnumerable<MSSQLConnectionDetails> Load() => LoadConnectionFromFile<MSSQLConnectionDetails>(FilePath);
        }

        [Fact]
        public void SavedConnectionsKeepTheirAuthenticationTypeThroughTheEncryptedFile()
        {
            var connections = new SavedConnections();
            connections.Save(new[]
            {
                new MSSQLConnectionDetails { ConnectionId = "a", Host = @"db\SQLEXPRESS", Port = 1533, Username = "sa", Password = "s3cret!", RememberPassword = true, AuthenticationType = MSSQLDatabaseAuthenticationType.SQLAuthentication },
                new MSSQLConnectionDetails { ConnectionId = "b", Host = "corp-db", AuthenticationType = MSSQLDatabaseAuthenticationType.WindowsAuthentication },
            });

            Assert.DoesNotContain("s3cret!", File.ReadAllText(connections.FilePath));
            var loaded = connections.Load().ToList();
            Assert.Equal(new[] { MSSQLDatabaseAuthenticationType.SQLAuthentication, MSSQLDatabaseAuthenticationType.WindowsAuthentication }, loaded.Select(c => c.AuthenticationType));
            Assert.Equal((@"db\SQLEXPRESS", 1533u, "s3cret!"), (loaded[0].Host, loaded[0].Port, loaded[0].Password));
        }

        [Fact]
        public void AddingAConnectionLeavesAnUnreadableConnectionsFileAsItIs()
        {
            var connections = new SavedConnections();
            File.WriteAllText(connections.FilePath, "not the saved connections");

            // The stand-in is no SQL Server connection: the add must stop before it is looked at.
            connections.AddNewDBC(new TestConnection());

            Assert.Equal("not the saved connections", File.ReadAllText(connections.FilePath));
            File.Delete(connections.FilePath);
        }

        // A named instance's port comes from the SQL Server Browser's reply (UDP 1434), here a
        // listener on this machine.
        [Theory]
        [InlineData("PORTTEST1", "ServerName;DEV;InstanceName;PORTTEST1;IsClustered;No;Version;16.0.1000.6;tcp;49733;;", 49733)]
        [InlineData("PORTTEST2", "ServerName;DEV;InstanceName;OTHER;IsClustered;No;Version;16.0.1000.6;tcp;49733;;", 0)]
        public async Task NamedInstancePortIsReadFromTheBrowserReply(string instance, string reply, int port)
        {
            using (UdpClient browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434)))
            {
                // A thread of its own: the resolver waits only a second for the reply, longer than
                // a busy thread pool may take to start a queued task.
                Task<byte[]> answered = Task.Factory.StartNew(() =>
                {
                    IPEndPoint from = null;
                    byte[] request = browser.Receive(ref from);
                    byte[] text = Encoding.UTF8.GetBytes(reply);
                    byte[] message = new byte[] { 0x05, (byte)(text.Length & 0xFF), (byte)(text.Length >> 8) }.Concat(text).ToArray();
                    browser.Send(message, message.Length, from);
                    return request;
                }, TaskCreationOptions.LongRunning);

                Assert.Equal(port, MSSQLInstancePortResolver.Instance.PortForInstance(instance, "127.0.0.1"));
                Assert.Equal(new byte[] { 0x04 }.Concat(Encoding.UTF8.GetBytes(instance)).Concat(new byte[] { 0x00 }), await answered);
            }
        }

        [Fact]
        public void HighlighterKeywordAndFunctionListsAndImageShipWithThePart()
        {
            using (Stream stream = Part.GetManifestResourceStream("SQLPro.MSSQLCore.Assets.AvalonEditMSSQL.xshd"))
            {
                var definition = HighlightingLoader.Load(XmlReader.Create(stream), null);
                // The names the editor recolours from the theme.
                Assert.Equal(new[] { "Comment", "String", "Punctuation", "Keywords", "NumberLiteral" }, definition.NamedHighlightingColors.Select(c => c.Name));
                Assert.Contains(definition.MainRuleSet.Rules, r => r.Color?.Name == "Keywords" && r.Regex.IsMatch("select"));
            }

            // SQLProKeywordHelper finds these by the end of the resource name.
            string[] names = Part.GetManifestResourceNames();
            using (Stream keywords = Part.GetManifestResourceStream(names.Single(n => n.EndsWith("MSSQLKeywords.json"))))
            using (Stream functions = Part.GetManifestResourceStream(names.Single(n => n.EndsWith("MSSQLFunctions.json"))))
            {
                Assert.Contains("SELECT", JArray.Parse(new StreamReader(keywords).ReadToEnd()).ToObject<string[]>());
                Assert.Contains("GETDATE", JObject.Parse(new StreamReader(functions).ReadToEnd()).Properties().Select(p => p.Name));
            }

            Assert.True(ResourceHelper.ResourceExists(Part, "assets/images/mssql_128x128.png"));
        }
    }
}
