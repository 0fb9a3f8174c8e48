/*
 * Describes one Postgres connection and builds everything tied to it: the client, query loader,
 * autocomplete, tree root, edit-row helper, query splitter and connection window. The static setup
 * registers the Postgres syntax highlighter once, from an embedded definition. Each instance
 * subscribes to PostgresClient.VersionLoadedEvent and takes the server version and Redshift flag
 * when the event names its own ConnectionId. SupportsInheritedTables then reads that version.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SQLPro.Core.Business;
using SQLPro.Core.UI;
using Jalsanix.Core.UI.Controls;
using Jalsanix.Core.Models;
using SQLPro.PostgresCore.DatabaseTree;
using SQLPro.Core.Highlighting;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.Business.EditResults;
using SQLPro.Core.Models;
using SQLPro.PostgresCore.UI;
using SQLPro.Core;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresDatabaseConnectionDetails : SQLProDBC
    {
        /// <summary>
        /// Any failure is swallowed, a missing resource included, so building a connection-details
        /// object never fails because of the highlighter.
        /// </summary>
        static PostgresDatabaseConnectionDetails()
        {
            try
            {
                RegisterHighlighter();
            }
            catch (Exception)
            {
            }
        }

        // A method of its own, so that the catch above also takes an editor that cannot be loaded.
        private static void RegisterHighlighter()
        {
            using (var stream = typeof(PostgresDatabaseConnectionDetails).Assembly.
                    GetManifestResourceStream("SQLPro.PostgresCore.Assets.AvalonEditPostgres.xshd"))
            {
                // A missing resource is turned into an exception so that it reaches the static
                // constructor's catch.
                if (stream == null)
                    throw new InvalidOperationException("Could not find embedded resource");
                // http://avalonedit.net/documentation/html/8C2C0783.htm
                QueryTextEditor.RegisterHighlighter(XDocument.Load(stream), "Postgres", ref IntellisenseData);
            }
        }

        public PostgresDatabaseConnectionDetails()
        {
            // The static event keeps a reference to every instance built through this constructor.
            PostgresClient.VersionLoadedEvent += PostgresClient_VersionLoadedEvent;
        }

        private void PostgresClient_VersionLoadedEvent(string connectionId, string version, bool isRedshift)
        {
            // Events for other connections, or with no id, are ignored.
            if (string.IsNullOrEmpty(connectionId))
                return;

            if (!connectionId.Equals(ConnectionId))
                return;

            this.PostgresServerVersion = version;
            this.IsRedshift = isRedshift;
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so this list already
        /// exists when RegisterHighlighter passes it by reference.
        /// </summary>
        private static IList<string> IntellisenseData = new List<string>();
        public override SQLEscaper Escaper => PostgresEscaper.Instance;
        public string PostgresServerVersion { get; internal set; }

        public override string DatabaseTypeDisplayName => "Postgres";

        public override sealed SQLProDatabaseClient CreateNewClient() { return new PostgresClient(this); }

        public override sealed HSSystemDatabaseQueryHelper QueryLoader => new PostgresSystemDatabaseQueries(this);

        protected override SQLProAutocompleteHelper CreateAutocompleteHelper()
        {
            return new PostgresAutocompleteHelper(this);
        }

        public override sealed uint DefaultPort => 5432;

        public override sealed string ImagePath128x128 => "pack://application:,,,/SQLPro.PostgresCore;component/Assets/Images/Postgres_128x128.png";

        public override sealed string HighlighterName
        {
            get { return "Postgres"; }
        }

        public override ISQLProResultSetQueryDetailsHelper ResultSetQueryDetailsHelper
        {
            get { return new PostgresResultSetQueryDetailsHelper(); }
        }

        public override sealed SQLProEditConnectionWindow CreateConnectionWindow()
        {
            return new PostgresConnectionWindowController(this);
        }

        public override sealed SQLMetaDataTokenizerOptions CreatePreParserOptions()
        {
            // A new options object is built on each call, and CreateQuerySplitter builds its
            // splitter from a new set as well.
            var preParserOptions = new SQLMetaDataTokenizerOptions();
            preParserOptions.HashMarksAreComments = true;
            preParserOptions.AllowNestedMultilineComments = false;
            preParserOptions.IncludeMSSQLVariables = false;

            return preParserOptions;
        }

        public override sealed HSQuerySplitter CreateQuerySplitter(HSQuerySplitter.QueryDetailsCompletionBlock completionBlock)
        {
            return new HSQuerySplitter(CreatePreParserOptions(), completionBlock);
        }

        public override sealed HSEditRowHelper CreateEditRowHelper()
        {
            // The edit helper works on a copy made by Clone, which carries the version and the
            // Redshift flag.
            return new PostgresEditRowHelper((Clone() as PostgresDatabaseConnectionDetails));
        }

        public bool IsRedshift { get; set; }

        public override SQLProDBC Clone()
        {
            var dbc = new PostgresDatabaseConnectionDetails();
            dbc.CopyFrom(this);

            // The SSH model is cloned separately, so the copy gets its own tunnel-settings object.
            if (SSHTunnelModel != null)
            {
                dbc.SSHTunnelModel = SSHTunnelModel.Clone();
            }

            // The version and the Redshift flag are set explicitly after CopyFrom.
            dbc.PostgresServerVersion = this.PostgresServerVersion;
            dbc.IsRedshift = this.IsRedshift;

            return dbc;
        }

        public override SQLProDatabaseTreeEntry CreateRootDatabaseTreeNode()
        {
            return new PostgresDatabaseTreeEntryServer(this);
        }

        public bool SupportsInheritedTables
        {
            get
            {
                Version version;
                // False only when the stored version parses and is below 9.4. For example, "9.3.5"
                // gives false and "10.4" gives true. Text that does not parse, such as "Failed to
                // load version", a lone number like "10", or no version at all, also gives true.
                if (Version.TryParse(this.PostgresServerVersion, out version) && version < new Version("9.4"))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
