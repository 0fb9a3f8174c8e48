/*
 * Top tree node for a Postgres server connection. When the node is expanded, BeginLoadChildEntries
 * fills Children with database nodes. If the connection details name a database, only that one is
 * added; otherwise every database the server lists is added. The listing runs on a background
 * task, and the results go to the UI dispatcher, which sets Children, hasLoaded,
 * possibleDatabaseNames and IsLoadingChildEntires. PossibleDatabaseNames returns null until a load
 * has finished.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.PostgresCore.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SQLPro.PostgresCore.DatabaseTree
{
    public sealed class PostgresDatabaseTreeEntryServer : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails, ISQLProDatabaseTreeEntryListDatabases
    {
        public string Details
        {
            get
            {
                // Shows "Loading" until the connection details hold a server version string; the
                // cast expects DBC to be PostgresDatabaseConnectionDetails.
                return (this.DBC as PostgresDatabaseConnectionDetails).PostgresServerVersion ?? "Loading";
            }
        }

        private IEnumerable<string> possibleDatabaseNames;

        public PostgresDatabaseTreeEntryServer(SQLProDBC dbc) : base(dbc)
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
                // The alias wins over the host, and an empty alias falls back to the host: alias
                // "" with host "db1" and user "bob" gives "db1 (bob)".
                var server = base.DBC.Alias;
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

        /// <summary>
        /// Set on the UI thread after a load finishes; later calls then return early unless
        /// forceReload is passed.
        /// </summary>
        private bool hasLoaded;

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (this.hasLoaded && !forceReload) return;

            // A load already running wins: a second call returns without starting another, even
            // with forceReload.
            if (this.IsLoadingChildEntires) return;
            this.IsLoadingChildEntires = true;

            this.Children.Clear();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var databaseEntries = new List<PostgresDatabaseTreeEntryDatabase>();
                var allDatabaseNames = new List<string>();
                string error = string.Empty;

                // If a database has been specifically given; don't show the rest.
                if (!string.IsNullOrEmpty(this.DBC.Database))
                {
                    var databaseEntry = new PostgresDatabaseTreeEntryDatabase(this.DBC, this.DBC.Database);
                    databaseEntry.IsExpanded = true;

                    databaseEntries.Add(databaseEntry);
                    allDatabaseNames.Add(this.DBC.Database);
                }
                else
                {
                    // No database selected - show all databases.
                    SQLProDatabaseConnectionPool.ExecuteQuery(delegate (SQLProDatabaseClient client, ref string errorMessage)
                    {
                        // Clearing first means the lists hold only the rows from the latest run of
                        // this delegate.
                        databaseEntries.Clear();
                        allDatabaseNames.Clear();

                        foreach (var databaseEntry in client.ListDatabases(ref errorMessage))
                        {
                            allDatabaseNames.Add(databaseEntry.DatabaseName);

                            // Each listed database node is built from DBC.Clone() with Database
                            // set to that name, rather than from this node's DBC.
                            var database = this.DBC.Clone();
                            database.Database = databaseEntry.DatabaseName;

                            databaseEntries.Add(new PostgresDatabaseTreeEntryDatabase(database, databaseEntry.DatabaseName));
                        }
                    }, this.DBC, ref error, true, false);
                }

                // Children and the loading flags are changed only in this dispatcher callback, on
                // the UI thread, after the background work ends.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.hasLoaded = true;

                    // Distinct is case-sensitive and the order ignores case, so ["b", "A", "a",
                    // "b"] gives "A", "a", "b". The query is stored unevaluated and runs again
                    // over allDatabaseNames each time it is enumerated.
                    possibleDatabaseNames = allDatabaseNames.Distinct().OrderBy(a => a, StringComparer.OrdinalIgnoreCase);

                    // An error replaces the database list entirely: only the error node is added,
                    // even if some databases were read.
                    if (!string.IsNullOrEmpty(error))
                    {
                        this.Children.Add(new SQLProErrorTreeEntry(this.DBC, error));
                    }
                    else
                    {
                        foreach (var entry in databaseEntries.OrderBy(db => db.DatabaseName))
                        {
                            this.Children.Add(entry);
                        }
                    }

                    // Cleared last, so a new load cannot start until this load's children are in
                    // place.
                    this.IsLoadingChildEntires = false;
                }));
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
            get { return base.PathForImageName("DatabaseTree-Server-Postgres.png"); }
        }
    }
}
