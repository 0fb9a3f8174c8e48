/*
 * Describes one SQL Server connection and builds the MSSQL-specific objects derived from it:
 * clients, query loaders, escaping, tokenizer options, editors and the database tree root. The
 * static constructor registers the MSSQL highlighter from an embedded resource before the type is
 * first used. MSSQLClient.Connect stores the server version and default schema here, and Clone
 * copies them, so later connections and edit helpers reuse them. Host parsing also accepts
 * server\instance names and resolves the instance's port when none was given.
 */
using System.Collections.Generic;
using Jalsanix.Core.UI.Controls;
using SQLPro.Core.Business;
using System.IO;
using System.Xml.Linq;
using SQLPro.MSSQLCore.DatabaseTree;
using SQLPro.MSSQLCore.UI;
using Jalsanix.Core;
using System;
using System.Data.SqlClient;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.UI;
using SQLPro.Core.Business.EditResults;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLDatabaseConnectionDetails : SQLProDBC
    {
        /// <summary>
        /// Passed by ref to RegisterHighlighter in the static constructor.
        /// </summary>
        private static IList<string> IntellisenseData;

		#region Constructor

		static MSSQLDatabaseConnectionDetails()
		{
            IntellisenseData = new List<string>();
            
            // Register the various highlighters
            using (Stream stream = typeof(MSSQLDatabaseConnectionDetails).Assembly
                .GetManifestResourceStream("SQLPro.MSSQLCore.Assets.AvalonEditMSSQL.xshd"))
            {
                // A missing resource makes the type initializer fail, so every later use of this
                // class throws TypeInitializationException.
                if (null == stream) throw new System.InvalidOperationException("Could not find embedded resource");

                QueryTextEditor.RegisterHighlighter(XDocument.Load(stream), "MSSQL",
                       ref IntellisenseData);
            }
        }

		#endregion

		#region Properties

		public override string DatabaseTypeDisplayName
		{
			get
			{
				return "SQL Server";
			}
        }

        public MSSQLDatabaseAuthenticationType AuthenticationType { get; set; }

        // 11.0.6020.0
        public string MSSQLServerVersion { get; internal set; }

        // Lazy fetched schema to try and ensure we default to the users schema instead of dbo for lookups
        public string DefaultSchema { get; internal set; }

        public sealed override string ImagePath128x128
        {
            get
            {
                return "pack://application:,,,/SQLPro.MSSQLCore;component/Assets/Images/MSSQL_128x128.png";
            }
        }

		public override SQLEscaper Escaper
		{
			get
			{
                return MSSQLEscaper.Instance;
			}
		}
        #endregion

        protected override SQLProAutocompleteHelper CreateAutocompleteHelper()
        {
            return new MSSQLAutocompleteHelper(this);
        }

        public sealed override HSEditRowHelper CreateEditRowHelper()
        {
            // Gives the edit helper its own copy, so changes it makes to the details do not reach
            // this object.
            return new MSSQLEditRowHelper(Clone() as MSSQLDatabaseConnectionDetails);
        }

        #region Overrides of SQLProDBC

        public override void GetHostAndPortForServer(ref string outHost, ref uint outPort,
            string targetServer, uint userSpecifiedPort)
        {
            string ignoredInstanceName = null;

            GetHostAndPortForServer(ref outHost, ref outPort,
                targetServer, userSpecifiedPort, ref ignoredInstanceName);
        }

        /// <summary>
        /// For "host\SQLEXPRESS", the text after the backslash is the instance name and the text
        /// before it is the host. A first base split of the full text supplies a port. If the user
        /// gave no port and that port is 0 or DefaultPort, the instance's port is looked up by
        /// name. The host-only text then goes through the base split.
        /// </summary>
        public void GetHostAndPortForServer(ref string outHost, ref uint outPort,
            string targetServer, uint userSpecifiedPort, ref string outInstanceName)
        {
            // SQLEXPRESS is the instance.
            if (-1 != targetServer.IndexOf('\\'))
            {
                string ignoredHost = null;

                // Should just be the host in this case
                base.GetHostAndPortForServer(ref ignoredHost, ref outPort,
                    targetServer, userSpecifiedPort);

                string instanceName = targetServer.Substring(targetServer.IndexOf('\\') + 1);
                targetServer = targetServer.Substring(0, targetServer.IndexOf('\\'));

                if (0 == userSpecifiedPort)
                {
                    if (0 == outPort || outPort.Equals(DefaultPort))
                    {
                        outPort = (uint)MSSQLInstancePortResolver.Instance.PortForInstance(instanceName,
                            targetServer, true);
                    }
                }

                outInstanceName = instanceName;
            }

            base.GetHostAndPortForServer(ref outHost, ref outPort, targetServer, userSpecifiedPort);
        }

		public sealed override string HighlighterName
		{
			get
			{
                return "MSSQL";
			}
		}
		public sealed override SQLProDatabaseClient CreateNewClient()
		{
			return new MSSQLClient(this);
		}

		public sealed override HSSystemDatabaseQueryHelper QueryLoader
		{
			get
			{
				return new MSSQLSystemDatabaseQueries(this);
			}
		}

		public sealed override uint DefaultPort
		{
			get
			{
				return 1433;
			}
        }

        public override ISQLProResultSetQueryDetailsHelper ResultSetQueryDetailsHelper
        {
            get
            {
                return new MSSQLResultSetQueryDetailsHelper();
            }
        }

        public sealed override SQLProEditConnectionWindow CreateConnectionWindow()
		{
			return new MSSQLConnectionWindowController(this);
		}
		
        /// <summary>
        /// The query splitter and the DELIMITER scan in MSSQLClient.ExecuteQueryDetails both use
        /// these options, so they agree that # does not start a comment and that block comments do
        /// not nest.
        /// </summary>
        public sealed override SQLMetaDataTokenizerOptions CreatePreParserOptions()
		{
			return new SQLMetaDataTokenizerOptions()
			{
				HashMarksAreComments = false,
            	AllowNestedMultilineComments = false,
                IncludeMSSQLVariables = false
			};
		}

	    public sealed override HSQuerySplitter CreateQuerySplitter(HSQuerySplitter.QueryDetailsCompletionBlock completionBlock)
	    {
	        return new HSQuerySplitter(CreatePreParserOptions(), completionBlock);
	    }

        /// <summary>
        /// The tunnel model is cloned rather than shared, and the three MSSQL-only properties are
        /// set here in addition to CopyFrom.
        /// </summary>
        public override SQLProDBC Clone()
        {
            MSSQLDatabaseConnectionDetails newDBC = new MSSQLDatabaseConnectionDetails();

            // Copy the base
            newDBC.CopyFrom(this);

            // Then do the individual members.
            if (null != SSHTunnelModel)
            {
                newDBC.SSHTunnelModel = SSHTunnelModel.Clone();
            }

            newDBC.MSSQLServerVersion = MSSQLServerVersion;
            newDBC.DefaultSchema = DefaultSchema;
            newDBC.AuthenticationType = AuthenticationType;

            return newDBC;
        }

        public override SQLProDatabaseTreeEntry CreateRootDatabaseTreeNode()
        {
            return new MSSQLDatabaseTreeEntryServer(this);
        }

        #endregion
    }
}
