/*
 * Builds the server node of the database tree. Its label comes from the connection's alias or host
 * plus the user name, its details text from the server version, and its children are one database
 * node per database. BeginLoadChildEntries does the lookup on a long-running background task,
 * either from the single database named in the connection or from the pooled list query, then
 * hands the results to the UI dispatcher, which fills Children and PossibleDatabaseNames. The
 * hasLoaded and IsLoadingChildEntires flags together stop a repeated or overlapping load.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SQLPro.MSSQLCore.DatabaseTree
{
    public sealed class MSSQLDatabaseTreeEntryServer : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails, ISQLProDatabaseTreeEntryListDatabases
    {
        public string Details
        {
            get
            {
                // Shows "Loading" for as long as the connection details carry no server version
                // string.
                return (this.DBC as Business.MSSQLDatabaseConnectionDetails).MSSQLServerVersion ?? "Loading";
            }
        }

        /// <summary>
        /// Null until the first load finishes, because it is only assigned inside the dispatcher
        /// callback.
        /// </summary>
        private IEnumerable<string> possibleDatabaseNames;

        public MSSQLDatabaseTreeEntryServer(SQLProDBC dbc) : base(dbc)
        {
        }

        public override bool CanHaveChildren
        {
            get
            {
                return true;
            }
        }

        public override string DisplayName
        {
            get
            {
                var server = base.DBC.Alias;
                // An empty or null alias falls back to the host, and a null user name shows as
                // "<user>"; for example alias "", host "srv1" and user null give "srv1 (<user>)".
                if (string.IsNullOrEmpty(server))
                {
                    server = base.DBC.Host;
                }

                return string.Format("{0} ({1})", server, base.DBC.Username ?? "<user>");
            }
        }

        public override string Identifier
        {
           get { return this.GetType().Name + "TODO --- server"; }
        }
        
        public override string StyleName
        {
            get { return "detailsTemplate"; }
        }

        private bool hasLoaded;

        public override void BeginLoadChildEntries(bool forceReload = false)
        {

            // A finished load is reused unless forceReload is set, but a running load is never
            // restarted, even when forceReload is set.
            if (this.hasLoaded && !forceReload) return;

            if (this.IsLoadingChildEntires) return;
            this.IsLoadingChildEntires = true;

            // Cleared on the calling thread before the task starts, so the node stays empty until
            // the dispatcher callback adds the new entries.
            this.Children.Clear();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var databaseEntries = new List<MSSQLDatabaseTreeEntryDatabase>();
                var allDatabaseNames = new List<string> { };
                string error = string.Empty;

                // If a database has been specifically given; don't show the rest.
                if (!string.IsNullOrEmpty(this.DBC.Database))
                {
                    var databaseEntry = new MSSQLDatabaseTreeEntryDatabase(this.DBC, this.DBC.Database);
                    databaseEntry.IsExpanded = true;

                    databaseEntries.Add(databaseEntry);
                    allDatabaseNames.Add(this.DBC.Database);
                }
                else
                {
                    // No database selected - show all databases.
                    SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
                    {
                        // Each run of the callback restarts the entry list, but allDatabaseNames
                        // is not reset here; the later Distinct removes any repeated names.
                        databaseEntries.Clear();
                        errorMessage = string.Empty;
                        string query = this.DBC.QueryLoader.QueryByTitle("General_ListDatabases");

                        var results = client.ExecuteQuery(query, ref errorMessage);
                        while (results.Next(ref errorMessage))
                        {
                            var databaseName = results.StringForColumnIndex(0);
                            allDatabaseNames.Add(databaseName);

                            // Database is set on a clone rather than on this.DBC, so each database
                            // node carries its own database name.
                            var databaseDBC = this.DBC.Clone();
                            databaseDBC.Database = databaseName;

                            var databaseEntry = new MSSQLDatabaseTreeEntryDatabase(databaseDBC, databaseName);
                            databaseEntry.IsExpanded = true;

                            databaseEntries.Add(databaseEntry);
                        }
                    }, this.DBC, ref error);
                }

                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                  new System.Action(
                      delegate
                      {
                          // Set even after an error, so a failed load is only retried with
                          // forceReload.
                          this.hasLoaded = true;

                          // A deferred LINQ query over allDatabaseNames that is re-evaluated on
                          // every enumeration. Distinct is case-sensitive but the sort is not, so
                          // "b", "A", "b" yields "A", "b".
                          possibleDatabaseNames = allDatabaseNames.Distinct().OrderBy(a => a, StringComparer.OrdinalIgnoreCase);

                          if (!string.IsNullOrEmpty(error))
                          {
                              var entry = new SQLProErrorTreeEntry(this.DBC, error);
                              this.Children.Add(entry);
                          }
                          else if (databaseEntries != null)
                          {
                              // Ordered with the default culture-aware comparer, which can differ
                              // from the ordinal case-insensitive order of PossibleDatabaseNames.
                              foreach (var entry in databaseEntries.OrderBy(db => db.DatabaseName))
                              {
                                  this.Children.Add(entry);
                              }
                          }

                          // Cleared last, so no new load can begin until Children holds the final
                          // entries.
                          this.IsLoadingChildEntires = false;
                      }
                  )
              );

            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        public IEnumerable<string> PossibleDatabaseNames
        {
            get
            {
                return possibleDatabaseNames;
            }
        }

        public override ContextMenu ContextMenu
        {
            get
            {
                return new ContextMenu() { Items = { NewQueryMenuItem, new Separator(), ConnectMenuItem, DisconnectMenuItem, new Separator(), RefreshMenuItem } };
            }
        }
        

        public override string Image
        {
            get { return base.PathForImageName("DatabaseTree-Server-MSSQL.png"); }
        }
    }
}
