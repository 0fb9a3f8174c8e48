/*
 * Connects to SQL Server over SqlClient, optionally through an SSH tunnel, and runs script text
 * for the editor. Connect builds a connection string from the shared connection details and opens
 * the single SqlConnection field. It then stores the server version and default schema on those
 * details if they are still empty. ExecuteQuery wraps a reader in an MSSQLClientResultSet.
 * ExecuteQueryDetails first strips DELIMITER directives and trailing delimiters from every query,
 * then runs the queries in order, feeding rows into a shared result-set helper and stopping after
 * the first failing query. Disconnect and IsConnected lock on the instance, and Dispose releases
 * both the connection and the tunnel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Jalsanix.Core;
using Jalsanix.Core.Extensions;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Linq;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.Business;
using SQLPro.Core.Chilkat;
using SQLPro.Core.Business.EditResults;
using Jalsanix.Core.MacOSCompatibility;
using Jalsanix.Core.Models;
using SQLPro.Core.UI;

namespace SQLPro.MSSQLCore.Business
{
    public sealed class MSSQLClient : SQLProDatabaseClient, IDisposable
    {
        /// <summary>
        /// Used when the configured port is 0; a final port equal to it is also left out of the
        /// data source.
        /// </summary>
        private const int DefaultMSSQLPort = 1433;

        /// <summary>
        /// Assigned by Connect and set to null by Disconnect. ExecuteQuery and IsConnected treat
        /// null as not connected.
        /// </summary>
        private SqlConnection sqlConnection;

        /// <summary>
        /// Created in Connect only when the details carry an SSH tunnel model. Its LocalPort
        /// replaces the server port, and Dispose disconnects it.
        /// </summary>
        private HSChilkatSSHTunnelHelper sshTunnel;

        /// <summary>
        /// Runs once, before the first MSSQLClient is created, and loads the native SQL Server type
        /// assemblies from the application's base directory. A failure is only logged, so the type
        /// still initializes and clients can be created.
        /// </summary>
        static MSSQLClient()
        {
            try
            {
                SqlServerTypes.Utilities.LoadNativeAssemblies(AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception error)
            {
                // This can happen if the native assemblies can't be
                // found. It may be easier to leave out the call to
                // Utilities.LoadNativeAssemblies and have the call to
                // Utilities.RegisterTypes bring in missing assemblies.
                HSLogHelper.LogError("Failed to load SQLServer types.", error);
            }
        }

        public MSSQLClient(MSSQLDatabaseConnectionDetails dbc) : base(dbc)
        {
        }

        /// <summary>
        /// Builds a display type name from catalog metadata. decimal always uses precision and
        /// scale: precision 18 with scale 2 gives decimal(18,2), and scale 0 gives decimal(18). For
        /// other types, a null or DBNull maxLength returns the name unchanged. A length of -1
        /// becomes (max) for the four listed variable types. nvarchar and nchar halve the byte
        /// length. Types outside the fixed-size list get the raw length, so varchar with 30 gives
        /// varchar(30).
        /// </summary>
        public static string DisplayForColumnType(string columnType, object maxLength, object precision, object scale)
        {
            // We aren't using maxlength to compute on decimals as it seems to differ genetically.
            if ("decimal".Equals(columnType, StringComparison.OrdinalIgnoreCase))
            {
                int scaleValue = 0;
                // A null or unparsable scale leaves scaleValue at 0, which selects the
                // single-argument form.
                Int32.TryParse(scale == null ? "0" : scale.ToString(), out scaleValue);

                if (scaleValue != 0)
                {
                    return String.Format("decimal({0},{1})", precision.ToString(), scaleValue.ToString());
                }
                else
                    return String.Format("decimal({0})", precision.ToString());
            }

            if (null != maxLength && DBNull.Value != maxLength)
            {
                int maxLengthValue = 0;
                // An unparsable length becomes 0 and goes through the branches below with that
                // value.
                int.TryParse(maxLength.ToString(), out maxLengthValue);

                if (-1 == maxLengthValue &&
                    ("NVARCHAR".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    || "VARCHAR".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    || "BINARY".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    || "VARBINARY".Equals(columnType, StringComparison.OrdinalIgnoreCase)))
                {
                    columnType += "(max)";
                } else if (-1 == maxLengthValue && "XML".Equals(columnType, StringComparison.OrdinalIgnoreCase))
                {
                    // Do nothing. No need to do any adjustments
                } else
                if ("NVARCHAR".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    || "NCHAR".Equals(columnType, StringComparison.OrdinalIgnoreCase))
                {
                    // The length is given in bytes and these types use two bytes per character, so
                    // shifting right by one gives characters: 100 becomes nvarchar(50).
                    columnType += string.Format("({0})",
                         (maxLengthValue >> 1).ToString());
                }
                else if (!"datetime".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"date".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"time".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"bit".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"int".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"image".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"tinyint".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"smallimage".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"ntext".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"uniqueidentifier".Equals(columnType, StringComparison.OrdinalIgnoreCase)
                    && !"hierarchyid".Equals(columnType, StringComparison.OrdinalIgnoreCase))
                {
                    columnType += string.Format("({0})",
                         maxLengthValue.ToString());
                }
            }

            return columnType;
        }

        #region Overrides of SQLProDatabaseClient

        /// <summary>
        /// Reads column 0 of each row as the database name and column 1 as the permission flag. The
        /// same errorMessage is passed to ExecuteQuery and to every Next call. A failed query
        /// returns an empty result set, so the list comes back empty.
        /// </summary>
        public override List<SQLProDatabaseEntry> ListDatabases(ref string errorMessage)
        {
            List<SQLProDatabaseEntry> databases = new List<SQLProDatabaseEntry>();
            DatabaseResultSet resultSet = ExecuteQuery(DatabaseConnectionDetails.QueryLoader.QueryByTitle("General_ListDatabases"), ref errorMessage);
            while (resultSet.Next(ref errorMessage))
            {
                databases.Add(new SQLProDatabaseEntry() { DatabaseName = resultSet.StringForColumnIndex(0), UserHasPermission = resultSet.BoolForColumnIndex(1) });
            }

            return databases;
        }

        public sealed override bool HasBeenCancelled
        {
            get
            {
                return hasBeenCancelled;
            }
        }

        private bool hasBeenCancelled = false;

        /// <summary>
        /// Connects in a fixed order: tunnel first, then host and port, then the connection string
        /// and the open, then the version and schema lookups. The schema lookup runs queries
        /// through this client, so it must come after the open. Only a tunnel failure or an open
        /// failure makes this return false; the two lookups never do.
        /// </summary>
        public override bool Connect(ref string errorMessage,
            HSChilkatSSHTunnelHelperDelegate sshDelegate = null)
        {
            // Needed for AuthenticationType, MSSQLServerVersion and DefaultSchema, which only the
            // MSSQL details carry.
            MSSQLDatabaseConnectionDetails mssqlDBC = DatabaseConnectionDetails as MSSQLDatabaseConnectionDetails;

            if (null != DatabaseConnectionDetails.SSHTunnelModel)
            {
                sshTunnel = InitializeSSH(sshDelegate, ref errorMessage);

                // A null tunnel or any error text counts as failure, and no database connection is
                // attempted.
                if (null == sshTunnel || !string.IsNullOrEmpty(errorMessage))
                {
                    return false;
                }
            }

			UInt32 serverPort = DatabaseConnectionDetails.Port;

			// If the user did not specify the port, we set it to the default.
			if (serverPort == 0)
			{
				serverPort = DefaultMSSQLPort;
			}

			// port starts as the defaulted value, and the split below can replace it. The split
			// receives the raw configured Port rather than serverPort, so it still sees 0 when no
			// port was set. That is what lets a host\instance name resolve the instance's own
			// port.
			UInt32 port = serverPort;
			string host = DatabaseConnectionDetails.Host;

			if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase)) host = "127.0.0.1";

            // Check just in case the host contains the port in it
            DatabaseConnectionDetails.GetHostAndPortForServer(ref host, ref port,
                host, DatabaseConnectionDetails.Port);

            // If they are using a SSH Tunnel, then we use the local port forwarded port
            if (null != sshTunnel)
            {
                // The tunnel forwards a local port to the server, so the client connects to
                // loopback on LocalPort instead of the remote host and port.
                port = (uint) sshTunnel.LocalPort;

                // Since we are going through an SSH tunnel - we want the host to be localhost
                host = "127.0.0.1";
            }

			if (0 != port && DefaultMSSQLPort != port)
			{
				host += String.Format(",{0}", port.ToString());
			}

            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
            // The tcp: prefix makes SqlClient use TCP for the connection.
            connectionStringBuilder.DataSource = String.Format("tcp:{0}", host);

            // Any other authentication value leaves both integrated security and the credentials
            // unset.
            if (mssqlDBC.AuthenticationType == MSSQLDatabaseAuthenticationType.WindowsAuthentication)
                connectionStringBuilder.IntegratedSecurity = true;
            else if (mssqlDBC.AuthenticationType == MSSQLDatabaseAuthenticationType.SQLAuthentication)
            {
                connectionStringBuilder.UserID = DatabaseConnectionDetails.Username ?? string.Empty;
                connectionStringBuilder.Password = DatabaseConnectionDetails.Password ?? string.Empty;
                connectionStringBuilder.IntegratedSecurity = false;
            }

            if (!String.IsNullOrEmpty(DatabaseConnectionDetails.Database))
                connectionStringBuilder.InitialCatalog = DatabaseConnectionDetails.Database;

            // Sets the CLR type mapping the reader uses for server types such as hierarchyid and
            // geometry. MSSQLClientResultSet.ObjectForColumnIndex falls back to raw bytes when
            // such a value cannot be produced.
            connectionStringBuilder.TypeSystemVersion = "SQL Server 2012";

            string connectionString = connectionStringBuilder.ConnectionString;

			try
			{
				sqlConnection = new SqlConnection(connectionString);
				sqlConnection.Open();
			}

			catch (Exception error)
			{
				// Only the exception message is returned. The connection never opened, so
				// IsConnected reports false through its state check.
				errorMessage = error.Message;
                return false;
			}

            // Runs only while no version is stored. Clone copies the version, so cloned details
            // skip this lookup.
            if(String.IsNullOrEmpty(mssqlDBC.MSSQLServerVersion))
            {
                try
                {
                    string serverInformationSql = DatabaseConnectionDetails.QueryLoader.QueryByTitle("DatabaseTree_ServerVersion");

                    // Uses the connection directly, so failures arrive as exceptions and are
                    // handled by the catch below rather than through errorMessage.
                    SqlCommand command = sqlConnection.CreateCommand();

                    command.CommandText = serverInformationSql;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string value = reader.GetString(0);
                            value = value.Replace("\t", "");
                            value = value.Replace("\r\n", "\n");
                            value = value.Replace("\r", "\n");
                            value = value.Replace("\n\n", "\n");
                            value = value.Replace("\n", String.Empty);
                            int copyrightIndex = value.IndexOf("Copyright", StringComparison.OrdinalIgnoreCase);
                            if (-1 != copyrightIndex) value = value.Substring(0, copyrightIndex);

                            value = value.Trim();
                            (DatabaseConnectionDetails as MSSQLDatabaseConnectionDetails).MSSQLServerVersion = value;
                        }
                    }
                }
                catch(Exception error)
                {
                    (DatabaseConnectionDetails as MSSQLDatabaseConnectionDetails).MSSQLServerVersion = "Failed to load version";
                    // The placeholder text is non-empty, so these details never retry the lookup.
                    HSLogHelper.LogError("Failed to load version.", error);
                }
            }

            // The schema is stored on the details, so later connections made with the same details
            // skip this query.
            if(string.IsNullOrEmpty((DatabaseConnectionDetails as MSSQLDatabaseConnectionDetails).DefaultSchema))
            {
                (DatabaseConnectionDetails as MSSQLDatabaseConnectionDetails).DefaultSchema =
					MSSQLDefaultSchemaHelper.Instance.SchemaForClient(this);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when at least one row was affected. A successful statement that
        /// affects no rows, such as DDL reporting -1, returns false and leaves errorMessage
        /// unchanged.
        /// </summary>
        public sealed override bool ExecuteNonQuery(string queryToExecute, ref string errorMessage)
        {
            try
            {
                var command = sqlConnection.CreateCommand();
                command.CommandText = queryToExecute;
                return command.ExecuteNonQuery() > 0;
            }

            catch (Exception e)
            {
                HSLogHelper.LogError("Error running query.", e);
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Clears errorMessage first, so an empty message means success. Both failure paths return
        /// an empty result set rather than null, so callers can always call Next and Dispose on the
        /// result.
        /// </summary>
        public sealed override DatabaseResultSet ExecuteQuery(string queryToExecute, ref string errorMessage)
        {
            errorMessage = null;

            if (null == sqlConnection)
            {
                HSLogHelper.LogInfo("mySQLConnection is closed. Not executing query.");
                errorMessage = "Not connected to the server.";
                return new SQLProEmptyResultSet();
            }

            var command = sqlConnection.CreateCommand();
            command.CommandText = queryToExecute;

            try
            {
                // The reader stays open inside the returned result set until its rows run out or
                // it is disposed. The connection string does not enable MARS, so another command
                // on this connection fails while that reader is open.
                return new MSSQLClientResultSet(command.ExecuteReader());
            }
            catch (Exception e)
            {
                HSLogHelper.LogError("Error running query.", e);
                errorMessage = e.Message;
                return new SQLProEmptyResultSet();
            }
        }

        /// <summary>
        /// Runs a script in two passes over the same query objects. The first pass rewrites each
        /// TargetQuery in place. The second executes each non-empty query and publishes its rows to
        /// resultSetHelper as they are read. It returns true even when a query fails; the failure
        /// is reported through errorMessage and that query's message list.
        /// </summary>
        public sealed override bool ExecuteQueryDetails(IEnumerable<HSQueryDetails> queryDetailsList,
            ref HSDatabaseResultSetHelper resultSetHelper,
            DidProcessQueryBlock didProcessQueryBlock,
            ref string errorMessage)
        {
            errorMessage = string.Empty;

            // https://stackoverflow.com/questions/23243119/sql-stored-procedure-declaration-using-the-go-delimiter
            // Delimiter detection. GO isn't actually a keyword
            string delimiter = ";";
			SQLMetaDataTokenizerOptions preParserOptions = DatabaseConnectionDetails.CreatePreParserOptions();

            // Captures the token after DELIMITER, up to whitespace or a slash: "DELIMITER $$"
            // captures $$.
            Regex delimiterRegex = new Regex(@"DELIMITER[\t ]+([^\s\/]+)", RegexOptions.IgnoreCase);

            // First pass, cleanup the queries
            foreach (HSQueryDetails queryDetails in queryDetailsList)
            {
                string targetQuery = queryDetails.TargetQuery;

                // Each pass removes one accepted DELIMITER directive and rescans the shortened
                // text. The loop ends when the regex finds no further match.
                bool continueMatching = true;
                while(continueMatching)
                {
                    NSRange searchRange = new NSRange(0, (uint) targetQuery.Length);

                    Match match;
                    SQLMetadataTokenizer tokenizer;
                    NSRange delimiterRange = new NSRange(0, 0);
                    bool shouldProcessDelimiter = false;

                    // Scans matches from left to right. A match is accepted only when the token at
                    // its captured text has type SQLParsingStateUnknown; otherwise the search
                    // restarts after that text.
                    while (true)
                    {
						HSLogHelper.LogInfoFormat("Delimiter check: {0}", searchRange.ToString());

                        match = delimiterRegex.Match(targetQuery, (int)searchRange.Location, (int)searchRange.Length);

                        if (!match.Success)
                        {
                            continueMatching = false;
                            break;
                        }

						tokenizer = new SQLMetadataTokenizer(targetQuery, preParserOptions);

						delimiterRange = new NSRange((uint)match.Groups[1].Index, (uint)match.Groups[1].Length);
						shouldProcessDelimiter = false;

						tokenizer.EnumerateTokensWithBlock((HSTokenizerToken token, uint index, ref bool stop) =>
						{
							// The first token that ends after the delimiter's start is the one
							// holding or following it, and the match is judged by that token's
							// type alone.
							if (token.Range.MaxRange > delimiterRange.Location)
							{
								if ((int)SQLParsingState.SQLParsingStateUnknown == token.Type)
								{
									shouldProcessDelimiter = true;
								}

								stop = true;
							}
						}, new NSRange(0, targetQuery.Length));

						// We want to check for comments. MSSQL allows comments to follow delimiters
						if (shouldProcessDelimiter)
						{
							break;
						}

						// A delimiter at position 10 with length 2 restarts the search at 12,
						// covering the rest of the text.
						uint offset = delimiterRange.MaxRange;

						searchRange = new NSRange(offset, (uint)targetQuery.Length - offset);
					}

					if (!continueMatching)
					{
						break;
					}

					// The captured token becomes the active delimiter, and the whole directive is
					// deleted. "DELIMITER //" is removed, and // is used from then on.
					delimiter = targetQuery.Substring((int)delimiterRange.Location, (int)delimiterRange.Length);
					targetQuery = targetQuery.StringByReplacingCharactersAtRange(match.Index, match.Length, "");

					// Might as well trim now
                    targetQuery = targetQuery.Trim();
				}

                targetQuery = targetQuery.Trim();

                // We will assume that if it ends with the delimiter, we should remove it
                // Only because we are trimmed we can ONLY do the below check
                if (targetQuery.EndsWith(delimiter))
                {
                    // Only one trailing delimiter is removed, so with ; the text "SELECT 1;;"
                    // becomes "SELECT 1;".
                    targetQuery = targetQuery.Substring(0, targetQuery.Length - delimiter.Length);
                }

                queryDetails.TargetQuery = targetQuery;
            }

            List<HSDatabaseResultSet> resultSetList = new List<HSDatabaseResultSet>();

            // Second pass, Execute the various queries
            foreach (HSQueryDetails queryDetails in queryDetailsList)
            {
                string targetQuery = queryDetails.TargetQuery;

                // Queries that the first pass left empty, such as one holding only a DELIMITER
                // directive, are not executed and get no result set.
                if(0 == targetQuery.Trim().Length)
                {
                    // Do nothing - no reason to execute it;
                    continue;
                }

                HSDatabaseResultSet newResultSet = new HSDatabaseResultSet();
                newResultSet.ExecutedQuery = targetQuery;
                newResultSet.CalculatedLineNumber = queryDetails.LineNumberOffset;
                newResultSet.QueryTextRange = queryDetails.QueryRange;

                // The result set is added to the list handed to resultSetHelper before it has rows
                // or is finished. The lock on resultSetHelper guards that shared list.
                lock(resultSetHelper)
                {
                    resultSetList.Add(newResultSet);
                    resultSetHelper.SetResultSets(resultSetList);
                }

                if(!String.IsNullOrEmpty(errorMessage))
                {
                    HSLogHelper.LogInfoFormat("Stopping with error: ({0}).", errorMessage);
                    break;
                }

                // Disposing the result set closes its reader even when the loop stops early, which
                // keeps the connection usable for the next command.
                using (var queryResultSet = ExecuteQuery(targetQuery, ref errorMessage))
                {
                    if(!String.IsNullOrEmpty(errorMessage))
                    {
                        HSLogHelper.LogInfo(string.Format("Error ({0}) running query: {1}", errorMessage, targetQuery));
                        newResultSet.Messages = new string[] { errorMessage }.ToList<string>();
                    }
                    else
                    {
                        // Rows are batched, so resultSetHelper's running total advances in steps
                        // rather than per row.
                        List<HSDatabaseResultSetRow> batchRows = new List<HSDatabaseResultSetRow>();

                        // Now we need to gather information and just queue it up to be written to the
                        // result set.
                        newResultSet.Rows = new List<HSDatabaseResultSetRow>();
                        newResultSet.ColumnNames = queryResultSet.ColumnNames.ToList<string>();
                        newResultSet.ColumnTypes = queryResultSet.ColumnTypes.ToList<object>();

                        // Row count
                        ulong count = 0;
                        while (queryResultSet.Next(ref errorMessage))
                        {
                            ++count;

                            // The check runs before the current row is added. With 250 rows, the
                            // flushes carry 99, then 100, then the remaining 51 after the loop.
                            if (0 == count % 100)
                            {
                                newResultSet.AddRows(batchRows);
                                resultSetHelper.IncrementTotalResultCountBy((uint)batchRows.Count);
                                batchRows.Clear();
                            }

                            // Now add it to our current result
                            uint columnCount = queryResultSet.ColumnCount;
                            if (0 != columnCount)
                            {
                                HSDatabaseResultSetRow rowValues = new HSDatabaseResultSetRow();
                                for (uint i = 0; i < columnCount; i++)
                                {
                                    rowValues.Add(queryResultSet.ObjectForColumnIndex(i));
                                }
                                batchRows.Add(rowValues);
                            }
                        }

                        // We want to write any outstanding rows that we batched but wasn't a multiple of 100.
                        if (0 != batchRows.Count)
                        {
                            newResultSet.AddRows(batchRows);
                            resultSetHelper.IncrementTotalResultCountBy((uint)batchRows.Count);
                            batchRows.Clear();
                        }

                        // Taken from the result set, which captured the count when its reader was
                        // created.
                        newResultSet.NumberOfRowsAffected = queryResultSet.numberOfAffectedRows;

                        // On the success path Messages is still empty here, so a summary is built.
                        // With columns it reports the row count, such as "(1 result)." or "(3
                        // results)."; without columns it reports affected rows, such as "(5 rows
                        // affected).".
                        if (null == newResultSet.Messages || 0 == newResultSet.Messages.Count)
                        {
                            string resultMessage = "Command completed successfully.";

                            if (null != newResultSet.ColumnNames && 0 != newResultSet.ColumnNames.Count)
                            {
                                resultMessage += string.Format(" ({0} result{1}).",
                                    newResultSet.Rows.Count.ToString(), 1 == newResultSet.Rows.Count ? "" : "s");
                            }
                            else
                                resultMessage += string.Format(" ({0} rows affected).",
                                    newResultSet.NumberOfRowsAffected.ToString());

                            newResultSet.Messages = new string[] { resultMessage }.ToList<string>();
                        }
                    }

                    if (null != newResultSet.Messages && 0 != newResultSet.Messages.Count)
                    {
                        resultSetHelper.IncrementTotalMessagesCountBy((uint) newResultSet.Messages.Count);
                    }
                    
                    // Set on both the success and error paths before any break.
                    newResultSet.Finished = true;

                    // We didn't succeed - exit now.
                    if(!string.IsNullOrEmpty(errorMessage))
                    {
                        break;
                    }
                }
            }

            // Always true, so callers must check errorMessage to detect a failed query.
            return true;
        }

        /// <summary>
        /// Shares the instance lock with IsConnected, so a check never sees the connection between
        /// Close and the null assignment. A second call finds null and does nothing.
        /// </summary>
        public sealed override void Disconnect()
        {
            lock (this)
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection = null;
                }
            }
        }



        /// <summary>
        /// Connecting, Open, Executing and Fetching all count as connected. Only a null connection
        /// or a Closed or Broken state does not.
        /// </summary>
        public sealed override bool IsConnected()
        {
            lock (this)
            {
                if (sqlConnection == null) return false;

                ConnectionState state = sqlConnection.State;

                if (ConnectionState.Closed == state ||
                    ConnectionState.Broken == state) return false;

                return true;
            }
        }

        #endregion

		#region IDisposable Implementation

		/// <summary>
		/// An explicit interface implementation, so it is reached only through an IDisposable
		/// reference such as a using block. The connection is closed before the tunnel it may run
		/// through.
		/// </summary>
		void IDisposable.Dispose()
		{
			// Close our connection
			Disconnect();

			if (null != sshTunnel)
			{
				sshTunnel.Disconnect();
				sshTunnel = null;
			}
		}

        #endregion
    }
}
