/*
 * Builds the "Views" folder node of a connection's database tree. On demand it lists every view
 * with the Postgres_ListDatabaseViews query on a background task and creates a view node for each
 * [schema, name] row. On the UI thread it sorts the nodes by schema and then name, showing schema
 * prefixes only when more than one schema appears. The constructor subscribes to table-removed
 * notifications and removes the matching view child when a drop on the same connection succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SQLPro.Core.Business;
using SQLPro.PostgresCore.Business;

namespace SQLPro.PostgresCore.DatabaseTree.Views
{
    internal class PostgresDatabaseTreeEntrySectionViews : SQLProDatabaseTreeEntry
    {
        /// <summary>
        /// Becomes true after the first finished load, even a failed one. Later expansions then
        /// skip the query until a forced reload.
        /// </summary>
        bool hasLoaded;
        public override sealed bool CanHaveChildren => true;
        public override String DisplayName
        {
            get
            {
                return "Views";
            }
        }

        public override sealed String Identifier
        {
            get
            {
                // A fixed identifier: the class name followed by "Views".
                return GetType().Name + "Views";
            }
        }
        public override sealed System.Windows.Controls.ContextMenu ContextMenu
        {
            get
            {
                var contextMenu = new System.Windows.Controls.ContextMenu();
                contextMenu.Items.Add(NewQueryMenuItem);
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add(RefreshMenuItem);
                return contextMenu;
            }
        }
        public PostgresDatabaseTreeEntrySectionViews(SQLProDBC dbc) : base(dbc)
        {
            // The handler is attached once per instance in the constructor and filters events by
            // connection itself.
            SQLProNotificationHelper.OnTableWasRemoved += SQLProNotificationHelper_OnTableWasRemoved;
        }

        void SQLProNotificationHelper_OnTableWasRemoved(SQLProDBC dbc, IEnumerable<string> tablePath)
        {
            // Not us.. leave.
            if (!dbc.Equals(DBC)) return;

            // Matches on the full path sequence. For example, ["public","v"] matches only view v
            // in schema public and never sales.v. Only the first match is removed, and no match
            // leaves Children unchanged.
            var removalEntry = this.Children.OfType<PostgresDatabaseTreeEntryDatabaseView>().Where(t => t.TablePath.SequenceEqual(tablePath)).FirstOrDefault();
            if (removalEntry != null) this.Children.Remove(removalEntry);
        }

        public override string StyleName => "imageAndLabelTemplate";

        public override System.String Image
        {
            get
            {
                return PathForImageName("DatabaseTree-Folder.png");
            }
        }

        public override void BeginLoadChildEntries(Boolean forceReload = false)
        {
            // A finished load is reused unless forced. A load in progress makes every call return
            // at once.
            if (this.hasLoaded && !forceReload)
                return;
            if (IsLoadingChildEntires)
                return;
            // The flag is set before clearing and starting the task, so a second expansion on the
            // UI thread stops at the check above.
            IsLoadingChildEntires = true;
            this.Children.Clear();

            Task.Factory.StartNew(() =>
            {
                var viewEntries = new List<PostgresDatabaseTreeEntryDatabaseView>();
                var uniqueSchemas = new HashSet<string>();

                // The block clears both collections first, so if the pool runs it more than once,
                // results from an earlier run do not pile up.
                var executeQueryBlock = new SQLProDatabaseConnectionPool.ExecuteQueryBlock((SQLProDatabaseClient client, ref string errorMessage) =>
                {
                    viewEntries.Clear();
                    uniqueSchemas.Clear();

                    errorMessage = String.Empty;

                    var query = this.DBC.QueryLoader.QueryByTitle("Postgres_ListDatabaseViews");
                    var schemaName = default(string);

                    // The {SCHEMA_CLAUSE} placeholder is replaced in both branches, so it never
                    // reaches the server as literal text.
                    if (!String.IsNullOrEmpty(schemaName))
                    {
                        var schemaClause = $"AND table_schema = '{schemaName}'";
                        query = query.Replace("{SCHEMA_CLAUSE}", schemaClause);
                    }
                    else
                    {
                        query = query.Replace("{SCHEMA_CLAUSE}", String.Empty);
                    }

                    var resultSet = client.ExecuteQuery(query, ref errorMessage);
                    // Column 0 holds the schema and column 1 the view name. Each row becomes a
                    // two-part path for the view node.
                    while (resultSet.Next(ref errorMessage))
                    {
                        var tableSchema = resultSet.StringForColumnIndex(0);
                        var viewName = resultSet.StringForColumnIndex(1);

                        // The set counts distinct schemas. For example, rows in public and sales
                        // give 2, which later turns schema display on.
                        uniqueSchemas.Add(tableSchema);

                        var viewEntry = new PostgresDatabaseTreeEntryDatabaseView(DBC, new[] { tableSchema, viewName });
                        viewEntries.Add(viewEntry);
                    }
                });

                var error = string.Empty;
                // The block runs against this connection, and any failure is reported through
                // error by ref.
                SQLProDatabaseConnectionPool.ExecuteQuery(executeQueryBlock, DBC, ref error, true, false);

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {

                    // Set even on failure, so the error node stays until a forced refresh.
                    hasLoaded = true;
                    // An error replaces the whole list with a single error node.
                    if (!String.IsNullOrEmpty(error))
                    {
                        var errorTreeEntry = new SQLProErrorTreeEntry(DBC, error);
                        this.Children.Add(errorTreeEntry);
                    }
                    else if (viewEntries != null)
                    {
                        // Sorted by schema and then by view name. For example, (sales,a),
                        // (public,z), (public,b) are added as public.b, public.z, sales.a.
                        foreach (var viewEntry in viewEntries.OrderBy(db => db.TablePath.First()).ThenBy(db => db.TablePath.Last()))
                        {
                            // If there is more than one schema we'll display it.
                            viewEntry.DisplaySchema = (uniqueSchemas.Count > 1);
                            this.Children.Add(viewEntry);
                        }
                    }
                    // Cleared last, on the UI thread, so a new load can start only after the
                    // children are added.
                    IsLoadingChildEntires = false;
                }));
            }, TaskCreationOptions.LongRunning);
        }
    }
}
