/*
 * Provides a connection type and a client that the other tests can create without the editor. The
 * connection returns null for most UI and database helpers, builds a query splitter that allows
 * nested block comments, and returns whatever query-details helper a test assigns. The client
 * keeps only a connected flag, returns an empty result set for queries and reports success for
 * every other call.
 */
using System.Collections.Generic;
using System.Threading;
using SQLPro.Core.Business;
using SQLPro.Core.Business.EditResults;
using SQLPro.Core.Chilkat;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.UI;

namespace SQLPro.Tests.Core
{
    // A connection kind of its own for the tests: the engines' connection classes reach the editor
    // (WPF) in their static constructors, so they cannot be created on this test host.
    internal sealed class TestConnection : SQLProDBC
    {
        /// <summary>
        /// Shared by all instances, raised atomically by CreateNewClient and never reset here, so a
        /// test has to compare it against a value read before its own calls.
        /// </summary>
        public static int ClientsCreated;

        public override SQLProDBC Clone()
        {
            var clone = new TestConnection();
            // Builds a TestConnection so that Clone keeps returning this type, and CopyFrom
            // carries over the base settings.
            clone.CopyFrom(this);
            return clone;
        }

        public override string DatabaseTypeDisplayName => "Test";
        public override SQLProDatabaseClient CreateNewClient()
        {
            Interlocked.Increment(ref ClientsCreated);
            return new TestClient(this);
        }
        public override HSSystemDatabaseQueryHelper QueryLoader => null;
        public override SQLEscaper Escaper => null;
        public override SQLMetaDataTokenizerOptions CreatePreParserOptions() => new SQLMetaDataTokenizerOptions() { AllowNestedMultilineComments = true };
        /// <summary>
        /// Each splitter gets new options from CreatePreParserOptions, so a change there affects
        /// every split made through this connection.
        /// </summary>
        public override HSQuerySplitter CreateQuerySplitter(HSQuerySplitter.QueryDetailsCompletionBlock completionBlock) => new HSQuerySplitter(CreatePreParserOptions(), completionBlock);
        public override HSEditRowHelper CreateEditRowHelper() => null;
        protected override SQLProAutocompleteHelper CreateAutocompleteHelper() => null;
        public override SQLProDatabaseTreeEntry CreateRootDatabaseTreeNode() => null;
        public override SQLProEditConnectionWindow CreateConnectionWindow() => null;
        public override uint DefaultPort => 1;
        public override string ImagePath128x128 => null;
        public override string HighlighterName => null;
        /// <summary>
        /// Set directly by a test; ResultSetQueryDetailsHelper returns it, and it stays null unless
        /// assigned.
        /// </summary>
        public ISQLProResultSetQueryDetailsHelper QueryDetailsHelper;
        public override ISQLProResultSetQueryDetailsHelper ResultSetQueryDetailsHelper => QueryDetailsHelper;
    }

    internal sealed class TestClient : SQLProDatabaseClient
    {
        private bool connected;

        public TestClient(SQLProDBC dbc) : base(dbc)
        {
        }

        public override bool Connect(ref string errorMessage, HSChilkatSSHTunnelHelperDelegate sshDelegate = null)
        {
            // Always succeeds and only sets the flag; no network or SSH tunnel is involved.
            connected = true;
            return true;
        }

        public override bool IsConnected() => connected;
        public override void Disconnect() => connected = false;
        public override bool HasBeenCancelled => false;
        public override List<SQLProDatabaseEntry> ListDatabases(ref string errorMessage) => null;
        /// <summary>
        /// Queries give an empty result set rather than null.
        /// </summary>
        public override DatabaseResultSet ExecuteQuery(string queryToExecute, ref string errorMessage) => new SQLProEmptyResultSet();
        public override bool ExecuteNonQuery(string queryToExecute, ref string errorMessage) => true;
        /// <summary>
        /// Reports success without running the statements or touching the result-set helper.
        /// </summary>
        public override bool ExecuteQueryDetails(IEnumerable<HSQueryDetails> queryDetails, ref HSDatabaseResultSetHelper resultSetHelper, DidProcessQueryBlock didProcessQueryBlock, ref string errorMessage) => true;
    }
}
