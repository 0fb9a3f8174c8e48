/*
 * Fills the database tree under a Snowflake server node and under a schema's Views folder. Each
 * node loads its children the same way. A guard skips the load when it has already run or is in
 * progress, then Children is cleared and a long-running task runs a named query through the
 * connection pool. The results are posted back through the WPF dispatcher, which adds them to
 * Children, sets the loaded flag and clears the loading flag. A failed query becomes a single
 * error child instead of entries. The Views folder also listens for view-removed notifications and
 * drops the matching child.
 */
using Jalsanix.Core.Business;
using Jalsanix.Core.UI;
using SQLPro.Core;
using SQLPro.Core.Business;
using SQLPro.Core.Business.QueryLoader;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using SQLPro.SnowflakeCore.DatabaseTree.Views;

namespace SQLPro.SnowflakeCore.DatabaseTree
{
    public sealed class SnowflakeDatabaseTreeEntryServer : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeEntryDetails, ISQLProDatabaseTreeEntryListDatabases
    {
        /// <summary>
        /// Shows the server version once the connection details hold one, and the text Loading
        /// while it is null.
        /// </summary>
        public string Details => (DBC as Business.SnowflakeDatabaseConnectionDetails).SnowflakeServerVersion ?? "Loading";
         
        public sealed override bool CanHaveChildren => true;

        public sealed override string DisplayName
        {
            get
            {
                // Alias wins over Host; with an empty alias, host myhost and no user name the
                // label is myhost (<user>).
                string name = DBC.Alias;
                if (string.IsNullOrEmpty(name))
                    name = DBC.Host;

                return String.Format("{0} ({1})", name, DBC.Username ?? "<user>");
            }
        }

        public sealed override string Identifier
        {
            get
            {
                return this.GetType().Name + "TODO --- server";
            }
        }

        public sealed override string StyleName => "detailsTemplate";

        public sealed override ContextMenu ContextMenu => new ContextMenu()
        {
            Items = { SQLProDatabaseTreeEntry.NewQueryMenuItem,
                        new Separator(),
                    SQLProDatabaseTreeEntry.ConnectMenuItem,
                    SQLProDatabaseTreeEntry.DisconnectMenuItem,
                                        new Separator(),
                    SQLProDatabaseTreeEntry.RefreshMenuItem,
                }
        };

        public sealed override string Image => this.PathForImageName("DatabaseTree-Server-Snowflake.png");

        /// <summary>
        /// Null until the first load finishes; afterwards it holds the distinct database names in
        /// case-insensitive ordinal order, which can differ from the order of the children set
        /// below.
        /// </summary>
        private IEnumerable<string> possibleDatabaseNames;
        public IEnumerable<string> PossibleDatabaseNames
        {
            get
            {
                return this.possibleDatabaseNames;
            }
        }

        /// <summary>
        /// Set on the UI thread when a load finishes, even when it failed, so later expansions
        /// without forceReload do not query again.
        /// </summary>
        private bool hasLoaded = false;

        public SnowflakeDatabaseTreeEntryServer(SQLProDBC dbc)
            : base(dbc)
        {
        }

        /// <summary>
        /// Fills Children by running the query off the UI thread and returns at once, leaving
        /// IsLoadingChildEntires true until the dispatcher callback finishes.
        /// </summary>
        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (this.hasLoaded && !forceReload)
                return;

            // Stops a second load from starting while the first task has not posted its results,
            // which would otherwise add the children twice.
            if (this.IsLoadingChildEntires)
                return;

            this.IsLoadingChildEntires = true;
            // Cleared here on the calling thread so the node shows no stale entries while the task
            // runs.
            this.Children.Clear();

            Task.Factory.StartNew(() =>
            {
                var databaseEntries = new List<SnowflakeDatabaseTreeEntryDatabase>();
                var allDatabaseNames = new List<string>();
                var error = String.Empty;

                // A connection bound to one database lists only that database, reusing this node's
                // DBC unchanged, and no query is run.
                if (!String.IsNullOrEmpty(this.DBC.Database))
                {
                    var databaseEntry = new SnowflakeDatabaseTreeEntryDatabase(this.DBC, this.DBC.Database)
                    {
                        IsExpanded = true
                    };

                    databaseEntries.Add(databaseEntry);
                    allDatabaseNames.Add(this.DBC.Database);
                }
                else
                {
                    // Rows are read through a pooled client; any failure message ends up in error,
                    // which decides the outcome on the UI thread.
                    SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) =>
                    {
                        // Starts the entry list empty each time the callback body runs.
                        databaseEntries.Clear();

                        errorMessage = String.Empty;

                        var sql = this.DBC.QueryLoader.QueryByTitle("General_ListDatabases");
                        var databaseResultSet = client.ExecuteQuery(sql, ref errorMessage);
                        while (databaseResultSet.Next(ref errorMessage))
                        {
                            var databaseName = databaseResultSet.StringForColumnIndex(0);
                            allDatabaseNames.Add(databaseName);

                            // Each database node gets its own cloned connection details with
                            // Database set to that row's name.
                            var newDBC = this.DBC.Clone();
                            newDBC.Database = databaseName;

                            var databaseEntry = new SnowflakeDatabaseTreeEntryDatabase(newDBC, databaseName)
                            {
                                IsExpanded = true
                            };

                            // The net value is collapsed; only the count check after the query can
                            // expand a database.
                            databaseEntry.IsExpanded = false;
                            databaseEntries.Add(databaseEntry);
                        }
                    }, this.DBC, ref error, true, false);
                }

                // With exactly one database, as in the bound-database case, that node starts
                // expanded; with two or more, all of them stay collapsed.
                if (databaseEntries.Count == 1)
                    databaseEntries.First().IsExpanded = true;

                // Children and the flags are touched only inside this dispatcher callback, on the
                // UI thread that owns the tree.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        this.hasLoaded = true;
                        this.possibleDatabaseNames = allDatabaseNames.Distinct().OrderBy(a => a, StringComparer.OrdinalIgnoreCase);

                        // An error replaces the whole list with one error entry, even if some rows
                        // were read before it.
                        if (!String.IsNullOrEmpty(error))
                        {
                            var entry = new SQLProErrorTreeEntry(this.DBC, error);
                            this.Children.Add(entry);
                        }
                        else if (databaseEntries != null)
                        {
                            // Sorted by DatabaseName with the default string comparer.
                            foreach (var databaseEntry in databaseEntries.OrderBy(db => db.DatabaseName))
                                this.Children.Add(databaseEntry);
                        }

                        // Cleared last, so a new load can start only after the children are in
                        // place.
                        this.IsLoadingChildEntires = false;
                    })
                );
            }, TaskCreationOptions.LongRunning);
        }
    }

    namespace Views
    {
        /// <summary>
        /// Folder node under a schema that lists the views belonging to parentSchema.
        /// </summary>
        internal class SnowflakeDatabaseTreeEntrySectionViews : SQLProDatabaseTreeEntry
        {
            private string parentSchema;
            
            private bool hasLoaded = false;
            
            public sealed override bool CanHaveChildren => true;

            public override string DisplayName => "Views";

            public sealed override string Identifier
            {
                get
                {
                    return this.GetType().Name + "Views";
                }
            }

            public sealed override ContextMenu ContextMenu => new ContextMenu()
            {
                Items = {   SQLProDatabaseTreeEntry.NewQueryMenuItem,
                            new Separator(),
                            SQLProDatabaseTreeEntry.RefreshMenuItem }
            };

            public SnowflakeDatabaseTreeEntrySectionViews(SQLProDBC dbc, string parentSchema) : base(dbc)
            {
                this.parentSchema = parentSchema;

                // The handler runs for every view removal on any connection, so it filters by DBC
                // itself.
                SQLProNotificationHelper.OnViewWasRemoved += SQLProNotificationHelper_OnViewWasRemoved;
            }

            void SQLProNotificationHelper_OnViewWasRemoved(SQLProDBC dbc, IEnumerable<string> viewPath)
            {
                // Only removals for an equal connection concern this folder; the child removed is
                // the first one whose ViewPath matches viewPath element by element, for example
                // schema and then view name.
                if (!dbc.Equals(DBC)) return;

                var entry = Children.OfType<Tables.SnowflakeDatabaseTreeEntryDatabaseView>().Where(v => v.ViewPath.SequenceEqual(viewPath)).FirstOrDefault();
                if (entry != null) Children.Remove(entry);
            }

            public override string StyleName => "imageAndLabelTemplate";

            public override string Image => this.PathForImageName("DatabaseTree-Folder.png");

            public override void BeginLoadChildEntries(bool forceReload = false)
            {
                if (this.hasLoaded && !forceReload)
                    return;

                if (this.IsLoadingChildEntires)
                    return;

                this.IsLoadingChildEntires = true;

                this.Children.Clear();

                Task.Factory.StartNew(() => 
                {
                    var viewEntries = new List<Tables.SnowflakeDatabaseTreeEntryDatabaseView>();
                    var error = String.Empty;

                    SQLProDatabaseConnectionPool.ExecuteQuery((SQLProDatabaseClient client, ref string errorMessage) => 
                    {
                        viewEntries.Clear();
                        
                        errorMessage = String.Empty;

                        // The query can return views of several schemas; the rows are filtered to
                        // parentSchema in the loop below.
                        var sql = this.DBC.QueryLoader.QueryByTitle("iOS_DatabaseTree_ListViews_NonSystem");

                        var databaseResultSet = client.ExecuteQuery(sql, ref errorMessage);

                        while (databaseResultSet.Next(ref errorMessage))
                        {
                            // Column 0 holds the schema and column 1 the view name; != is an
                            // exact, case-sensitive comparison, so a schema spelled with different
                            // casing is skipped.
                            if (this.parentSchema != databaseResultSet.StringForColumnIndex(0))
                                continue;

                            var viewName = databaseResultSet.StringForColumnIndex(1);
                            
                            // Each view uses this folder's DBC and a two-part path of schema and
                            // view name.
                            var viewEntry = new Tables.SnowflakeDatabaseTreeEntryDatabaseView(DBC, new string[] { this.parentSchema, viewName });
                            viewEntries.Add(viewEntry);
                        }
                    }, this.DBC, ref error, true, false);

                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            this.hasLoaded = true;

                            if (!String.IsNullOrEmpty(error))
                            {
                                var entry = new SQLProErrorTreeEntry(this.DBC, error);
                                this.Children.Add(entry);
                            }
                            else if (viewEntries != null)
                            {
                                // Ordered by the view name, the last element of the path.
                                foreach (var viewEntry in viewEntries.OrderBy(view => view.ViewPath.LastOrDefault()))
                                    this.Children.Add(viewEntry);
                            }

                            this.IsLoadingChildEntires = false;
                        })
                    );
                }, TaskCreationOptions.LongRunning);
            }
        }
    }
}
