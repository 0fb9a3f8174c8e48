/*
 * Opens a Snowflake connection through the Snowflake.Data ADO.NET driver, optionally through an
 * SSH tunnel, and runs SQL on it for the rest of SQLPro. Connect builds the connection string from
 * the connection details and fills in the server version when it is not yet known. ExecuteQuery
 * and ExecuteNonQuery run on the single snowflakeConnection field, which Disconnect nulls and
 * IsConnected tests. ExecuteQueryDetails first strips DELIMITER directives and trailing delimiters
 * from each split query. It then runs the queries in order through ExecuteQuery, streaming rows
 * into result sets published through the shared helper and stopping at the first error.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Windows;

using SQLPro.Core.UI;
using Jalsanix.Core;
using Jalsanix.Core.MacOSCompatibility;
using SQLPro.Core.Business;
using SQLPro.Core.Highlighting.Tokenizer;
using SQLPro.Core.Chilkat;
using Snowflake.Data;
using Snowflake.Data.Client;
using Jalsanix.Core.Extensions;

namespace SQLPro.SnowflakeCore.Business
{
    public sealed class SnowflakeClient : SQLPro.Core.Business.SQLProDatabaseClient, IDisposable
    {
        /// <summary>
        /// Port of the Snowflake endpoint when none is set; a port equal to it is left out of the
        /// connection string.
        /// </summary>
        public const int DefaultPort = 443;

        /// <summary>
        /// Null until Connect creates it and again after Disconnect; IsConnected and ExecuteQuery
        /// treat null as closed.
        /// </summary>
        private SnowflakeDbConnection snowflakeConnection = null;
        /// <summary>
        /// Set only when the details carry an SSH tunnel model; its local port then replaces the
        /// configured port.
        /// </summary>
        private HSChilkatSSHTunnelHelper sshTunnel;

        private bool hasBeenCancelled;
        public override sealed bool HasBeenCancelled => hasBeenCancelled;

        #region INIT
        public SnowflakeClient(SnowflakeDatabaseConnectionDetails dbc):base(dbc)
        {

        }
        #endregion

        /// <summary>
        /// Returns false with errorMessage set when the tunnel setup or the driver's Open fails. A
        /// non-empty errorMessage after InitializeSSH counts as failure even if a tunnel object
        /// came back, so the caller should pass in an empty message.
        /// </summary>
        public override bool Connect(ref string errorMessage, HSChilkatSSHTunnelHelperDelegate sshDelegate = null)
        {
            if(DatabaseConnectionDetails.SSHTunnelModel != null)
            {
                sshTunnel = this.InitializeSSH(sshDelegate, ref errorMessage);

                if (sshTunnel == null || false == string.IsNullOrEmpty(errorMessage))
                {
                    return false;
                }
            }

            uint port = DatabaseConnectionDetails.Port;
            // A port of 0 means none was set; it falls back to 443, which later means no port key
            // is written.
            if (0 == port)
            {
                port = DefaultPort;
            }

            string host = DatabaseConnectionDetails.Host;

            // Only the name localhost, in any letter case, is rewritten to the loopback address;
            // other hosts pass through unchanged.
            if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                host = "127.0.0.1";
            }

            // With a tunnel, the tunnel's local port replaces both the configured and the default
            // port.
            if (sshTunnel != null)
            {
                port = (uint)sshTunnel.LocalPort;
            }

            // The account key takes the account identifier, so a full host such as
            // xy12345.snowflakecomputing.com is cut back to xy12345; a host without that suffix is
            // used as the account as it stands.
            if (host.EndsWith(".snowflakecomputing.com", StringComparison.OrdinalIgnoreCase))
            {
                host = host.Substring(0, host.Length - ".snowflakecomputing.com".Length);
            }

            SnowflakeDatabaseConnectionDetails sdbc = (SnowflakeDatabaseConnectionDetails)DatabaseConnectionDetails;

            // DbConnectionStringBuilder joins the key=value pairs and quotes values that need it,
            // so a password containing a semicolon stays one value.
            var connectionString = new DbConnectionStringBuilder();
            connectionString["account"] = host;
            if (sshTunnel != null)
            {
                // The account stays the server's; the connection goes through the tunnel's local end
                connectionString["host"] = "127.0.0.1";
            }

            // The port is written only when it differs from 443. For example, a tunnel on local
            // port 50000 gives port=50000, while a direct connection on 0 or 443 leaves the
            // driver's default.
            if (DefaultPort != port)
            {
                connectionString["port"] = port;
            }

            // Each optional setting is added only when non-empty, so blank fields leave the
            // driver's own defaults instead of sending empty values.
            if (false == string.IsNullOrEmpty(sdbc.Username))
            {
                connectionString["user"] = sdbc.Username;
            }

            if (false == string.IsNullOrEmpty(sdbc.Password))
            {
                connectionString["password"] = sdbc.Password;
            }

            if (false == string.IsNullOrEmpty(sdbc.Database))
            {
                connectionString["db"] = sdbc.Database;
            }

            if (false == string.IsNullOrEmpty(sdbc.Role))
            {
                connectionString["role"] = sdbc.Role;
            }

            if (false == string.IsNullOrEmpty(sdbc.Warehouse))
            {
                connectionString["warehouse"] = sdbc.Warehouse;
            }

            try
            {
                snowflakeConnection = new SnowflakeDbConnection();
                snowflakeConnection.ConnectionString = connectionString.ConnectionString;
                snowflakeConnection.Open();
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }

            // The version is queried only when the details do not already hold one, so a clone
            // carrying the value skips the round trip. A failure here is logged and stored as
            // text, but the connection still counts as made.
            if (string.IsNullOrEmpty(sdbc.SnowflakeServerVersion))
            {
                try
                {
                    var sql = DatabaseConnectionDetails.QueryLoader.QueryByTitle("DatabaseTree_ServerVersion");

                    var cmd = snowflakeConnection.CreateCommand();
                    cmd.CommandText = sql;

                    using (var dataReader = cmd.ExecuteReader())
                    {
                        // If the query returns several rows, the last row's first column wins.
                        // With no rows the version stays empty and is queried again on the next
                        // Connect.
                        while (dataReader.Read())
                        {
                            sdbc.SnowflakeServerVersion = dataReader.GetString(0);
                        }
                    }
                }
                catch(Exception e)
                {
                    sdbc.SnowflakeServerVersion = "Failed to load version";
                    Jalsanix.Core.HSLogHelper.LogError("Failed to load version.", e);
                }
            }

            return true;

        }

        /// <summary>
        /// Takes column 0 of each row of the loader's General_ListDatabases query as a name and
        /// marks every entry as permitted. When the query fails, ExecuteQuery returns an empty
        /// result set, so the list comes back empty with errorMessage set.
        /// </summary>
        public override List<SQLProDatabaseEntry> ListDatabases(ref string errorMessage)
        {
            var databases = new List<SQLProDatabaseEntry>();
            var resultSet = ExecuteQuery(DatabaseConnectionDetails.QueryLoader.QueryByTitle("General_ListDatabases"), ref errorMessage);
            while (resultSet.Next(ref errorMessage))
            {
                databases.Add(new SQLProDatabaseEntry() { DatabaseName = resultSet.StringForColumnIndex(0), UserHasPermission = true });
            }

            return databases;
        }

        /// <summary>
        /// Reports true only when the driver returns a positive affected-row count, so a successful
        /// statement reporting 0 or fewer rows returns false. Exceptions are logged and their
        /// message copied to errorMessage.
        /// </summary>
        public override sealed bool ExecuteNonQuery(string queryToExecute, ref string errorMessage)
        {
            try
            {
                var cmd = snowflakeConnection.CreateCommand();
                cmd.CommandText = queryToExecute;
                return cmd.ExecuteNonQuery() > 0;
            }
            catch(Exception e)
            {
                Jalsanix.Core.HSLogHelper.LogError("Error running query.", e);
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Never throws for a failed query; a null connection or a driver exception yields an empty
        /// result set with errorMessage set.
        /// </summary>
        public override sealed DatabaseResultSet ExecuteQuery(string queryToExecute, ref string errorMessage)
        {
            if (null == snowflakeConnection)
            {
                Jalsanix.Core.HSLogHelper.LogInfo("snowflakeConnection is closed. Not executing query.");
                errorMessage = "The connection is closed.";
                return new SQLProEmptyResultSet();
            }

            // The command is disposed when this method returns. The reader passed on is owned by
            // the returned result set, which closes it when Next runs out of rows or fails, or on
            // Dispose.
            using (var command = snowflakeConnection.CreateCommand())
            {
                command.CommandText = queryToExecute;
                try
                {
                    return new SnowflakeClientResultSet(command.ExecuteReader() as SnowflakeDbDataReader);
                }
                catch(Exception exception)
                {
                    Jalsanix.Core.HSLogHelper.LogError("Error running query.", exception);
                    errorMessage = exception.Message;
                    return new SQLProEmptyResultSet();
                }
			}
        }

        /// <summary>
        /// Works in two passes: the first rewrites each TargetQuery in place, removing DELIMITER
        /// directives and one trailing delimiter, and the second runs the queries. The delimiter
        /// carries over from one query to the next, so DELIMITER $$ in one query makes $$ the
        /// terminator stripped from later ones until another directive appears. Always returns
        /// true; failures show up as result-set messages and in errorMessage.
        /// </summary>
        public override sealed bool ExecuteQueryDetails(IEnumerable<HSQueryDetails> queryDetailsList, ref HSDatabaseResultSetHelper resultSetHelper, DidProcessQueryBlock didProcessQueryBlock, ref string errorMessage)
        {
            // Starts as the semicolon and changes only when a DELIMITER match is accepted by the
            // tokenizer check below.
            string delimiter = ";";


				
            // These are the same options the query splitter is built with, so the parsing states
            // seen here match how the queries were split.
            var preParserOptions = DatabaseConnectionDetails.CreatePreParserOptions();

				// Matches DELIMITER, then spaces or tabs, then the new delimiter as group 1, which
				// runs up to whitespace or a slash. For example, 'DELIMITER $$' captures $$, while
				// 'DELIMITER //' does not match at all.
				var delimiterRegexp = new Regex(@"DELIMITER[\t ]+([^\s\/]+)", RegexOptions.IgnoreCase);

				// We actually only care about the delimited queries having a delimiter... so lets just update just those
				foreach (var queryDetails in queryDetailsList)
				{
					var targetQuery = queryDetails.TargetQuery;

                    bool hasMatchingDelimiter = true;
                    // Now...check to see if we need to modify our delimiter
                    while (hasMatchingDelimiter)
					{
					    // Each pass of the outer loop searches the whole, possibly shortened,
					    // query from the start again, so several directives in one query are
					    // removed one at a time.
					    var range = new NSRange(0, (uint)targetQuery.Length);
                        Match delimiterMatch;
                        NSRange delimiterRange = new NSRange(0u, 0u);

                        // Walks the regex matches from left to right until one is accepted. A
                        // rejected match moves the search window past its captured delimiter.
                        while (true)
                        {

					        Jalsanix.Core.HSLogHelper.LogInfoFormat("Delimiter check: {0}", range.ToString());
					        delimiterMatch = delimiterRegexp.Match(targetQuery, (int)range.Location, (int)range.Length);
					        if (false == delimiterMatch.Success)
					        {
					            hasMatchingDelimiter = false;
					            break;
					        }

					        // The tokenizer is built over the whole text each time, since the
					        // parsing state at the match depends on everything before it.
					        var tokenizer = new SQLMetadataTokenizer(targetQuery, preParserOptions);

                            delimiterRange = new NSRange((uint)delimiterMatch.Groups[1].Index, (uint)delimiterMatch.Groups[1].Length);

                            bool shouldProcessDelimiter = false;

					        tokenizer.EnumerateTokensWithBlock((HSTokenizerToken token, uint index, ref bool stop) => {                         
					    		// Stops at the first token that ends after the start of the
					    		// captured delimiter, the token covering its first character or
					    		// the next one. Only that token's type decides whether the match
					    		// counts.
					    		if(token.Range.MaxRange > delimiterRange.Location)
					        	{
					            	if(token.Type == (uint)SQLParsingState.SQLParsingStateUnknown)
					            	{
					                	shouldProcessDelimiter = true;
					            	}
					            	stop = true;
					        	}
					        }, new NSRange(0, targetQuery.Length));

                            if (shouldProcessDelimiter)
                            {
                                break;
                            }

                            // We need to find the next delimiter
                            var newRangeLocation = delimiterRange.MaxRange;
                            // For example, in a 40-character query with a rejected match whose
                            // delimiter spans 20 to 22, the next search covers 22 to 40.
                            range = new NSRange(newRangeLocation, (uint)targetQuery.Length - newRangeLocation);
					    }

                        if (false == hasMatchingDelimiter)
                        {
                            break;
                        }

					    // The delimiter text is read before the directive is cut out, because the
					    // removal shifts every later index. Only the whole match, such as
					    // 'DELIMITER $$', is removed; text after it stays.
					    delimiter = targetQuery.Substring((int)delimiterRange.Location, (int)delimiterRange.Length);
					    targetQuery = targetQuery.StringByReplacingCharactersAtRange(delimiterMatch.Index, delimiterMatch.Length, "");
					    targetQuery = targetQuery.Trim();
					}


					// Now, we need to remove the delimiters
					targetQuery = targetQuery.Trim();
					// Only one trailing copy is removed, and only of the delimiter in force after
					// this query's directives. For example, 'SELECT 1;' becomes 'SELECT 1', while
					// with $$ in force 'SELECT 1;' keeps its semicolon.
					if (targetQuery.EndsWith(delimiter))
					{
						// Remove it completely
						targetQuery = targetQuery.Substring(0, targetQuery.Length - delimiter.Length);
					}

					// Writes back into the caller's objects, so the second loop and the caller
					// both see the rewritten text.
					queryDetails.TargetQuery = targetQuery;
				}

            // After each add, the growing list is handed to the helper under a lock on the helper.
            // A reader of the helper therefore sees each result set as soon as it starts, before
            // any of its rows are in.
            List<HSDatabaseResultSet> resultSets = new List<HSDatabaseResultSet>();
            foreach(var queryDetails in queryDetailsList)
            {
                string queryToExecute = queryDetails.TargetQuery;
                // Empty query?
                if(false == string.IsNullOrEmpty(queryToExecute.Trim()))
                {
                    var resultSet = new HSDatabaseResultSet();
                    resultSet.ExecutedQuery = queryToExecute;
                    resultSet.CalculatedLineNumber = queryDetails.LineNumberOffset;
                    resultSet.QueryTextRange = queryDetails.QueryRange;

                    lock(resultSetHelper)
                    {
                        resultSets.Add(resultSet);
                        resultSetHelper.SetResultSets(resultSets);
                    }

                    // errorMessage is shared across iterations and may already be set on entry. In
                    // that case the first non-empty query's result set is published but nothing
                    // runs.
                    if(false == string.IsNullOrEmpty(errorMessage))
                    {
                        // A problem was encountered before the error should have
                        // stopped us from executing
                        Jalsanix.Core.HSLogHelper.LogInfoFormat("Stopping with error: ({0}).", errorMessage);
                        break;
                    }

                    using (DatabaseResultSet databaseResultSet = ExecuteQuery(queryToExecute, ref errorMessage))
                    {
                        if(false == string.IsNullOrEmpty(errorMessage))
                        {
                            Jalsanix.Core.HSLogHelper.LogInfo(string.Format("Error ({0}) running query: {1}", errorMessage, queryToExecute));
                            // we're done
                            resultSet.Messages = new string[] {errorMessage}.ToList();
                        }
                        else
                        {
                            List<Jalsanix.Core.Models.HSDatabaseResultSetRow> rows = new List<Jalsanix.Core.Models.HSDatabaseResultSetRow>();
                            resultSet.Rows = new List<Jalsanix.Core.Models.HSDatabaseResultSetRow>();

                            // For each column, get the name
                            resultSet.ColumnNames = databaseResultSet.ColumnNames.ToList();
                            resultSet.ColumnTypes = databaseResultSet.ColumnTypes.ToList<object>();

                            ulong rowCount = 0;

                            while (databaseResultSet.Next(ref errorMessage))
                            {
                                // Rows are flushed in batches to the result set and the helper's
                                // total, so listeners can show partial results. The count is
                                // checked before the row is added, so the first flush at row 100
                                // carries 99 rows, and each later flush carries 100.
                                if (0 == (++rowCount % 100))
                                {
                                    // Every 100, add, then signal that we have additional rows for anyone
                                    // that is listening
                                    resultSet.AddRows(rows);

                                    resultSetHelper.IncrementTotalResultCountBy(
                                        (uint)rows.Count);

                                    rows.Clear();
                                }

                                // A column count of 0 adds no row, even when Next returned true.
                                uint columnCount = databaseResultSet.ColumnCount;
                                if (0 != columnCount)
                                {
                                    var columnValues = new Jalsanix.Core.Models.HSDatabaseResultSetRow();
                                    for (uint x = 0; x < columnCount; x++)
                                    {
                                        object value = databaseResultSet.ObjectForColumnIndex(x);

                                        columnValues.Add(value);
                                    }

                                    rows.Add(columnValues);
                                }
                            }

                            // Flushes the last partial batch; for example, 250 rows arrive as 99,
                            // then 100, then 51 here.
                            if(0 != rows.Count)
                            {
                                resultSet.AddRows(rows);
                                resultSetHelper.IncrementTotalResultCountBy(
                                    (uint)rows.Count);
                                rows.Clear();
                            }

                            resultSet.NumberOfRowsAffected = databaseResultSet.numberOfAffectedRows;

                            // Next reports read failures through the same errorMessage. Rows read
                            // before the failure are kept, and the error becomes the only message.
                            if (false == string.IsNullOrEmpty(errorMessage))
                            {
                                // Reading the rows failed
                                resultSet.Messages = new string[] {errorMessage}.ToList();
                            }

                            // For example, 1 row gives 'Command completed successfully. (1
                            // result).' and 3 rows give '(3 results).'. A result without columns
                            // reports the affected-row count instead.
                            if (null == resultSet.Messages || 0 == resultSet.Messages.Count)
                            {
                                string message = "Command completed successfully.";

                                if (null != resultSet.ColumnNames && 0 != resultSet.ColumnNames.Count)
                                {
                                    message += string.Format(" ({0} result{1}).", resultSet.Rows.Count.ToString(),
                                        1 == resultSet.Rows.Count ? "" : "s");
                                }
                                else
                                {
                                    message += string.Format(" ({0} rows affected).",
                                        resultSet.NumberOfRowsAffected.ToString());
                                }

                                resultSet.Messages = new string[] {message}.ToList();
                            }

                        }

                        if (null != resultSet.Messages && 0 != resultSet.Messages.Count)
                        {
                            resultSetHelper.IncrementTotalMessagesCountBy((uint)resultSet.Messages.Count);
                        }

                        // Set on both the success and the error path, after the messages are in
                        // place.
                        resultSet.Finished = true;

                        // The first failing query ends the run; later queries get no result set.
                        if (false == string.IsNullOrEmpty(errorMessage))
                        {
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Locks on the instance so Disconnect and IsConnected do not interleave. A second call
        /// does nothing because the field is already null.
        /// </summary>
        public override sealed void Disconnect()
        {
            lock (this)
            {
                if (null != snowflakeConnection)
                {
                    snowflakeConnection.Close();
                    snowflakeConnection = null;
                }
            }
        }

        /// <summary>
        /// Determine if database is currently connected
        /// </summary>
        /// <returns>bool</returns>
        public override sealed bool IsConnected()
        {
            lock (this)
            {
                return null != snowflakeConnection;
            }
        }

        /// <summary>
        /// Dispose of our connection
        /// </summary>
        void IDisposable.Dispose()
        {
            // Closes the database connection before the tunnel it may run through.
            this.Disconnect();

            if(sshTunnel != null)
            {
                sshTunnel.Disconnect();
                sshTunnel = null;
            }
        }


    }
}
