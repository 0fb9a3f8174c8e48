/*
 * Shows the Tables folder in the database tree, with one PostgresDatabaseTreeEntryDatabaseTable
 * child per table. Tables are loaded on a background task through PostgresTableLoader and then
 * added on the UI dispatcher, sorted by schema and then by table. The hasLoaded and
 * IsLoadingChildEntires flags stop repeated loads. A subscription to the table-removed
 * notification drops the matching child when a table is removed on the same connection.
 */
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.PostgresCore.Business;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
namespace SQLPro.PostgresCore.DatabaseTree.Tables
{
    class PostgresDatabaseTreeEntrySectionTables : SQLProDatabaseTreeEntry
    {
        /// <summary>
        /// Set on the UI thread once a load finishes, even one that failed, so later expansions
        /// skip loading unless forceReload is passed.
        /// </summary>
        private bool hasLoaded;

        public sealed override bool CanHaveChildren
        {
            get { return true; }
        }

        public override string DisplayName { get { return "Tables"; } }

        public sealed override string Identifier
        {
            // Built from the runtime type name, so a subclass gets its own identifier.
            get { return this.GetType().Name + "Tables"; }
        }

        public sealed override ContextMenu ContextMenu
        {
            get
            {
                // A new menu is built on every get.
                var contextMenu = new ContextMenu()
                {
                    Items = {  NewQueryMenuItem,
                                       new Separator(),
                                     RefreshMenuItem
                }
                };

                return contextMenu;
            }
        }

        public PostgresDatabaseTreeEntrySectionTables(SQLProDBC dbc)
            : base(dbc)
        {
            SQLProNotificationHelper.OnTableWasRemoved += SQLProNotificationHelper_OnTableWasRemoved;
        }

        /// <summary>
        /// Only events for an equal connection apply. The child is matched by exact, ordered path
        /// equality, for example ["public", "orders"].
        /// </summary>
        void SQLProNotificationHelper_OnTableWasRemoved(SQLProDBC dbc, IEnumerable<string> tablePath)
        {
            // We don't care.
            if (!dbc.Equals(this.DBC))
                return;

            var removalEntry =
                Children
                .OfType<PostgresDatabaseTreeEntryDatabaseTable>()
                .Where(t => t.TablePath.SequenceEqual(tablePath))
                .FirstOrDefault();

            if (null != removalEntry)
            {
                this.Children.Remove(removalEntry);
            }
        }

        public override string StyleName { get { return "imageAndLabelTemplate"; } }
        public override string Image { get { return PathForImageName("DatabaseTree-Folder.png"); } }

        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            if (hasLoaded && !forceReload)
                return;

            // A load that is already running is not started again, even when forceReload is
            // passed.
            if (this.IsLoadingChildEntires)
                return;

            this.IsLoadingChildEntires = true;

            // Children are cleared before the load starts, so the folder shows empty until the
            // dispatcher callback adds the results.
            this.Children.Clear();

            Task.Factory.StartNew(() =>
            {
                var tableEntries = new List<PostgresDatabaseTreeEntryDatabaseTable>();

                // So we know if we have multiple schemas
                var uniqueSchemas = new HashSet<string>();

                var tableLoader = new PostgresTableLoader(this.DBC as PostgresDatabaseConnectionDetails);
                string error = string.Empty;
                var results = tableLoader.LoadTables(false, ref error);
                foreach (var entry in results)
                {
                    var schemaName = entry.Schema;
                    var tableName = entry.TableName;

                    // Collected so that schema names are displayed only when the tables span more
                    // than one schema.
                    uniqueSchemas.Add(schemaName);

                    // Create database tree entry
                    var databaseTreeEntry = new PostgresDatabaseTreeEntryDatabaseTable(this.DBC, new string[] { schemaName, tableName });
                    tableEntries.Add(databaseTreeEntry);
                }

                // Results are handed to the application dispatcher, so Children is changed on the
                // UI thread rather than on the worker task.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    hasLoaded = true;
                    if (null != tableEntries)
                    {
                        foreach (var tableEntry in tableEntries.OrderBy(db => db.TablePath.First()).ThenBy(db => db.TablePath.Last()))
                        {
                            // With tables in both public and sales, every entry shows its schema;
                            // with only public, no entry does.
                            tableEntry.DisplaySchema = uniqueSchemas.Count > 1;

                            this.Children.Add(tableEntry);
                        }
                    }

                    if (!string.IsNullOrEmpty(error))
                    {
                        var errorTreeEntry = new
                          SQLProErrorTreeEntry(this.DBC, error);

                        // The error entry goes first, above any tables that did load.
                        this.Children.Insert(0, errorTreeEntry);
                    }

                    // Cleared only here, after the children are added, so a new load cannot start
                    // while this one is still publishing its results.
                    this.IsLoadingChildEntires = false;
                }
                ));
            }, TaskCreationOptions.LongRunning);
        }
    }
}
