/*
 * Describes one database connection and the engine-specific parts a subclass must supply, such as
 * the client, escaper, query splitter, tree root and edit-row helper. A hash built from the
 * connection fields keys a static, process-wide cache, so connection objects with the same type
 * and settings share one autocomplete helper. GetHostAndPortForServer turns the server text a user
 * typed into a host and a port, falling back to the subclass's DefaultPort.
 */
using SQLPro.Core.Business;
using SQLPro.Core.Business.EditResults;
using SQLPro.Core.Chilkat;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.UI;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SQLPro.Core.Business
{
    using Jalsanix.Core.Business;

    public abstract class SQLProDBC
    {
        /// <summary>
        /// Shared by every connection object and keyed by GetHashCode. No code here removes
        /// entries, so a helper lives for the rest of the process.
        /// </summary>
        private static Dictionary<int, SQLProAutocompleteHelper> AutocompleteHelperLookup;
        private static Regex portRegex;

        public abstract SQLProDBC Clone();
        public abstract string DatabaseTypeDisplayName { get; }

        public abstract SQLProDatabaseClient CreateNewClient();
        public abstract HSSystemDatabaseQueryHelper QueryLoader { get; }
        public abstract SQLEscaper Escaper { get; }
        public abstract SQLMetaDataTokenizerOptions CreatePreParserOptions();

        public abstract HSQuerySplitter CreateQuerySplitter(HSQuerySplitter.QueryDetailsCompletionBlock completionBlock);

        /// <summary>
        /// This helper is used by our edit rows. This contains the basic logic such as generating insert, update, etc.
        /// </summary>
        /// <returns></returns>
        public abstract HSEditRowHelper CreateEditRowHelper();

        protected abstract SQLProAutocompleteHelper CreateAutocompleteHelper();

        public bool IsSampleDBC { get; set; }
        public string ConnectionId { get; set; }
        public string Alias { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string Host { get; set; }
        public uint Port { get; set; }
        public string Database { get; set; }
        public bool RememberPassword { get; set; }
        public bool IsReadOnlyIntent { get; set; }

        public HSSSHTunnelModel SSHTunnelModel { get; set; }

        static SQLProDBC()
        {
            // The pattern finds a comma or colon, optional whitespace and a run of digits, and
            // captures the digits. For "server1,1433" the capture is "1433".
            portRegex = new Regex(@"[,:]\s*([0-9]+)", RegexOptions.Compiled);
            AutocompleteHelperLookup = new Dictionary<int, SQLProAutocompleteHelper>();
        }

        public abstract SQLProDatabaseTreeEntry CreateRootDatabaseTreeNode();
        public abstract SQLProEditConnectionWindow CreateConnectionWindow();

        public abstract uint DefaultPort { get; }

        public abstract string ImagePath128x128 { get; }

        /// <summary>
        /// Joins the concrete type name with user, password, host, port and database, and adds the
        /// SSH tunnel model's text when one is set. Null text fields count as empty. Two
        /// connection objects with the same text reach the same server and database the same way;
        /// the connection pool keys its clients by it.
        /// </summary>
        public string ConnectionDescription
        {
            get
            {
                var description = string.Format("{0}{1}{2}{3}{4}{5}", this.GetType().Name, Username ?? "", Password ?? "", Host ?? "",
                    Port.ToString(), Database ?? "");

                if (SSHTunnelModel != null)
                {
                    description += SSHTunnelModel.ToString();
                }
                return description;
            }
        }

        /// <summary>
        /// Hashes ConnectionDescription. Changing any of its fields changes the hash, so the object
        /// then maps to a different cache entry.
        /// </summary>
        public override int GetHashCode()
        {
            return ConnectionDescription.GetHashCode();
        }

        public SQLProAutocompleteHelper AutocompleteHelper()
        {
            // The lock makes the check and the insert one step, so two threads asking for the same
            // settings get the same helper.
            var hashCode = this.GetHashCode();
            lock (SQLProDBC.AutocompleteHelperLookup)
            {
                if (SQLProDBC.AutocompleteHelperLookup.ContainsKey(hashCode))
                {
                    return SQLProDBC.AutocompleteHelperLookup[hashCode];
                }
                var sqlProAutocompleteHelper = CreateAutocompleteHelper();
                SQLProDBC.AutocompleteHelperLookup[hashCode] = sqlProAutocompleteHelper;
                return sqlProAutocompleteHelper;
            }
        }
        public abstract string HighlighterName { get; }
        public abstract ISQLProResultSetQueryDetailsHelper ResultSetQueryDetailsHelper { get; }
        /// <summary>
        /// Copies the connection settings field by field. The method is virtual, so a subclass can
        /// also copy its own fields.
        /// </summary>
        public virtual void CopyFrom(SQLProDBC dbc)
        {
            this.IsSampleDBC = dbc.IsSampleDBC;
            this.ConnectionId = dbc.ConnectionId;
            this.Alias = dbc.Alias;
            this.Host = dbc.Host;
            this.Username = dbc.Username;
            this.Password = dbc.Password;
            this.RememberPassword = dbc.RememberPassword;
            this.IsReadOnlyIntent = dbc.IsReadOnlyIntent;
            this.Port = dbc.Port;
            this.Database = dbc.Database;
            this.SSHTunnelModel = dbc.SSHTunnelModel;
        }

        /// <summary>
        /// May vary depending on DBMS. Will break up targetServer and set
        /// host and port accordingly.
        /// </summary>
        /// <param name="outHost"></param>
        /// <param name="outPort"></param>
        /// <param name="targetServer"></param>
        /// <param name="userSpecifiedPort"></param>
        public virtual void GetHostAndPortForServer(ref string outHost, ref UInt32 outPort, string targetServer, UInt32 userSpecifiedPort)
        {
            targetServer = targetServer.Trim();

            // If an IP address is provided let's process immediately.
            if (HSIPAddressHelper.IsValidIPAddress(targetServer))
            {
                // When the text is a valid IP address, it is taken whole as the host and never
                // searched for a port.
                outHost = targetServer;

                // outPort is passed by ref, so a nonzero value the caller already set survives.
                // Only zero falls back to DefaultPort.
                if (0 == outPort)
                    outPort = this.DefaultPort;

                // State port provided by a user
                if (0 != userSpecifiedPort)
                    outPort = userSpecifiedPort;

                return;
            }

            // Else the host will specify a port
            var matches = portRegex.Matches(targetServer);

            // The last match is used, so earlier digits after a colon or comma stay in the host:
            // "a:1:2" gives port 2 and host "a:1". A number too large for UInt32 makes
            // UInt32.Parse throw OverflowException.
            if (0 != matches.Count)
            {
                var lastMatch = matches[matches.Count - 1];
                if (lastMatch.Success)
                {
                    // hostname:port OR hostname,port
                    // Get the last match in case someone does this.thing.com:port
                    outPort = UInt32.Parse(lastMatch.Groups[1].Value);
                    // Cuts the host at the start of the whole match, which drops the separator and
                    // the port. Spaces before the separator stay in the host.
                    targetServer = targetServer.Substring(0, lastMatch.Groups[0].Index);
                }
            }

            // The port is chosen in this order: a port from the user, then a port found in the
            // text, then a nonzero incoming outPort, then DefaultPort. For example, "server1,1433"
            // with userSpecifiedPort 0 gives 1433, and with 3306 it gives 3306.
            if (0 == outPort)
                outPort = this.DefaultPort;

            // State port provided by a user
            if (0 != userSpecifiedPort)
                outPort = userSpecifiedPort;

            // Host is just going to be target server I think..
            outHost = targetServer;
        }
    }
}
