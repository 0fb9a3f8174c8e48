/*
 * Provides the Tables folder for one schema in the database tree, along with a view leaf node.
 * BeginLoadChildEntries is guarded against repeat and overlapping loads. It clears the children,
 * fills the schema clause into the stored DatabaseTree_ListTables query and runs it on a
 * long-running task. On the UI dispatcher it then adds the table nodes sorted by name, or a single
 * error node. The folder removes a child when the table-removed notification names that child's
 * path on the same connection. The view node opens a capped SELECT on double-click, and its
 * context menu offers select, script, export, drop and refresh actions.
 */
using Jalsanix.Core.Business;
using Jalsanix.Core.UI;
using SQLPro.Core.Business;
using SQLPro.Core.Business.QueryLoader;
using SQLPro.Core.PreviewQueryWindow;
using SQLPro.SnowflakeCore.QueryLoaders.StoredProcedures;
using SQLPro.SnowflakeCore.QueryLoaders.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SQLPro.SnowflakeCore.DatabaseTree.Tables
{
    class SnowflakeDatabaseTreeEntrySectionTables : SQLProDatabaseTreeEntry
    {
        public override sealed bool CanHaveChildren { get { return true; } }
        public override string DisplayName { get { return "Tables"; } }
        public override sealed string Identifier { get { return this.GetType().Name + "Tables"; } }
        public override sealed ContextMenu ContextMenu
        {
            get
            {
                var contextMenu = new ContextMenu()
                {
                    Items = { NewQueryMenuItem, new Separator(), RefreshMenuItem }
                };
                return contextMenu;
            }
        }
        /// <summary>
        /// Filters the table query and is also the first element of every table path this folder
        /// creates.
        /// </summary>
        private string parentSchema;

        public SnowflakeDatabaseTreeEntrySectionTables(SQLProDBC dbc, string parentSchema)
                : base(dbc)
        {
            this.parentSchema = parentSchema;

            // The event is static and this class never removes the handler, so from here on the
            // notification helper holds a reference to this folder.
            SQLProNotificationHelper.OnTableWasRemoved += SQLProNotificationHelper_OnTableWasRemoved;
        }

        void SQLProNotificationHelper_OnTableWasRemoved(SQLProDBC dbc, IEnumerable<string> tablePath)
        {
            // Notifications from other connections are ignored.
            if (!dbc.Equals(DBC)) return;

            // A full path match is needed, so {"S","T"} removes only table T in schema S, not a
            // table T in another schema.
            var entry = Children.OfType<SnowflakeDatabaseTreeEntryDatabaseTable>().Where(t => t.TablePath.SequenceEqual(tablePath)).FirstOrDefault();
            if (entry != null) Children.Remove(entry);
        }

        // An example of styling for individual tree entry types
        public override string StyleName { get { return "imageAndLabelTemplate"; } }
        public override string Image { get { return PathForImageName("DatabaseTree-Folder.png"); } }

        bool hasLoaded = false;
        public override void BeginLoadChildEntries(bool forceReload = false)
        {
            // Caller may request loading again because they changed some settings
            // Should really be done in a better way
            if (hasLoaded && !forceReload)
                return;

            // An in-progress load is never restarted, even with forceReload; the flag is cleared
            // only in the dispatcher callback.
            if (IsLoadingChildEntires) return;

            // Set before the children are cleared, so the folder stays empty until the callback
            // runs.
            IsLoadingChildEntires = true;
            // Remove all the children first.
            Children.Clear();

            // LongRunning requests a dedicated thread for the blocking query, keeping it off the
            // UI thread.
            Task.Factory.StartNew(
            () => {
                var tableEntries = new List<SnowflakeDatabaseTreeEntryDatabaseTable>();

                SQLProDatabaseConnectionPool.ExecuteQueryBlock blockToExecute = (SQLProDatabaseClient client, ref string errorMessage) =>
                {
                    // Cleared on entry so each run of the block starts from an empty list.
                    tableEntries.Clear();

                    // Reset so that errorMessage reflects only this run.
                    errorMessage = string.Empty;

                    // Fetch the tables
                    var query = DBC.QueryLoader.QueryByTitle("DatabaseTree_ListTables");
                    // What is the query for a specific schema?
                    var escapedSchema = (parentSchema ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
                    // Backslashes and single quotes are doubled. For example, schema MY'S gives
                    // AND table_schema = 'MY''S', and a null schema gives table_schema = ''.
                    var schemaClause = string.Format("AND table_schema = '{0}'", escapedSchema);
                    // The stored query must contain the {SCHEMA_CLAUSE} token; if it does not,
                    // Replace leaves the query unchanged and no schema filter is applied.
                    query = query.Replace("{SCHEMA_CLAUSE}", schemaClause);
                    
                    var resultSet = client.ExecuteQuery(query, ref errorMessage);
                    while (resultSet.Next(ref errorMessage))
                    {
                        // The name is read by the TABLE_NAME header, and each table gets a
                        // two-part path of schema and name.
                        var tableName = resultSet.StringForColumn("TABLE_NAME");
                        SnowflakeDatabaseTreeEntryDatabaseTable tableEntry
                            = new SnowflakeDatabaseTreeEntryDatabaseTable(DBC, new string[] { parentSchema, tableName });

                        tableEntries.Add(tableEntry);
                    }
                };

                string error = string.Empty;
                // The block runs on a pooled connection, and any failure text is left in error for
                // the callback to check.
                SQLProDatabaseConnectionPool.ExecuteQuery(blockToExecute, DBC, ref error, true, false);

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    () =>
                    {
                        // Flag as having loaded
                        this.hasLoaded = true;

                        // A non-empty error takes precedence: one error node is shown and any rows
                        // already read are discarded.
                        if (!string.IsNullOrEmpty(error))
                        {
                            var errorEntry = new SQLProErrorTreeEntry(DBC, error);
                            Children.Add(errorEntry);
                        }
                        else
                        {
                            // Entries are ordered by the last path element, the table name, so
                            // {S,"B"} is added after {S,"A"}; an empty result leaves the folder
                            // empty.
                            if (tableEntries != null)
                                foreach (SnowflakeDatabaseTreeEntryDatabaseTable child in tableEntries.OrderBy(table => table.TablePath.LastOrDefault()))
                                {
                                    Children.Add(child);
                                }
                        }

                        // Cleared last, so a reload requested before this point is ignored rather
                        // than interleaved.
                        IsLoadingChildEntires = false;
                    }));
            }, TaskCreationOptions.LongRunning);
        }
    }

    /// <summary>
    /// Leaf node for one view, keyed by ViewPath; it implements the double-click interface, so the
    /// tree can run a query from it directly.
    /// </summary>
    internal class SnowflakeDatabaseTreeEntryDatabaseView : SQLProDatabaseTreeEntry, ISQLProDatabaseTreeHasDoubleClick
    {
        public IEnumerable<string> ViewPath { get; internal set; }
        public override sealed bool CanHaveChildren { get { return false; } }
        /// <summary>
        /// Shows the last path element, or null when the path is empty.
        /// </summary>
        public override sealed string DisplayName { get { return ViewPath.LastOrDefault(); } }
        public override sealed string Identifier { get { return this.GetType().Name + "table"; } }
        public override sealed string StyleName { get { return "imageAndLabelTemplate"; } }
        public override sealed string Image { get { return PathForImageName("DatabaseTree-Table.png"); } }

        public SnowflakeDatabaseTreeEntryDatabaseView(SQLProDBC dbc, string[] viewPath)
                : base(dbc)
        {
            ViewPath = viewPath;
        }

        /// <summary>
        /// Runs the capped select through the shared command, with the clicked element as the
        /// command target.
        /// </summary>
        public void HandleDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SQLPro.Core.Business.SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand.Execute(SelectQueryLoader, sender as System.Windows.IInputElement);
        }

        /// <summary>
        /// Builds a new static loader each time it is read, using the connection's escaper on
        /// ViewPath and capping the result at 1000 rows.
        /// </summary>
        SQLProStaticQueryLoader SelectQueryLoader
        {
            get
            {
                return new SQLProStaticQueryLoader(string.Format("SELECT * FROM {0} LIMIT 1000;", DBC.Escaper.EscapeTablePath(ViewPath)));
            }
        }

        public override sealed ContextMenu ContextMenu
        {
            get
            {
                var scriptCreateViewLoader = new SnowflakeScriptCreateViewQueryLoader(ViewPath);
                var scriptDropViewLoader = new SnowflakeScriptDropViewQueryLoader(ViewPath);
                var scriptDropAndCreateViewLoader = new SnowflakeScriptDropAndCreateViewQueryLoader(ViewPath);

                System.Windows.Controls.MenuItem selectMenuItem = new System.Windows.Controls.MenuItem() { Header = "Select top 1,000 rows", Command = SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand, CommandParameter = SelectQueryLoader };

                System.Windows.Controls.MenuItem scriptMenu = new System.Windows.Controls.MenuItem() { Header = "Script as" };
                scriptMenu.Items.Add(new MenuItem() { Header = "CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = scriptCreateViewLoader });
                scriptMenu.Items.Add(new MenuItem() { Header = "DROP", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = scriptDropViewLoader });
                scriptMenu.Items.Add(new MenuItem() { Header = "DROP and CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = scriptDropAndCreateViewLoader });

                System.Windows.Controls.MenuItem exportMenu = new System.Windows.Controls.MenuItem() { Header = "Export" };
                // The CSV export command receives the view path itself as its parameter.
                exportMenu.Items.Add(new MenuItem() { Header = "CSV", Command = SQLProDatabaseTreeEntryCommands.ExportTableAsCSVCommand, CommandParameter = ViewPath });

                // Drop view menu item
                SQLProPreviewQueryModel previewDropViewCommand = new SQLProPreviewQueryModel()
                {
                    QueryLoader = new SnowflakeScriptDropViewQueryLoader(ViewPath),
                    Title = "Drop view",
                    InformationText = string.Format("Are you sure that you would like to drop the view `{0}`? Once it has been dropped, it cannot be recovered.",
                            String.Join(".", ViewPath)),
                    AcceptTitle = "Drop view",
                    ProgressTitle = "Dropping view",
                    DBC = DBC,
                    OnQueryExecutedSuccessfully = () =>
                    {
                        // Runs only after the drop succeeds. Listeners for view removal are
                        // notified, and then a toast names the joined path, for example S.V.
                        SQLProNotificationHelper.RaiseViewWasRemoved(DBC, ViewPath);

                        ToastNotifications.PostSuccess(string.Format("View {0} has been dropped.", String.Join(".", ViewPath)));
                    }
                };

                System.Windows.Controls.MenuItem dropViewMenu = new System.Windows.Controls.MenuItem()
                {
                    Header = "Drop view...",
                    Command = SQLProDatabaseTreeEntryCommands.PreviewQueryCommand,
                    CommandParameter = previewDropViewCommand
                };

                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Items.Add(NewQueryMenuItem);
                contextMenu.Items.Add(new System.Windows.Controls.Separator());
                // Connections with read-only intent get no Drop item; selecting, scripting and
                // exporting remain available.
                if (!DBC.IsReadOnlyIntent)
                {
                    contextMenu.Items.Add(dropViewMenu);
                    contextMenu.Items.Add(new System.Windows.Controls.Separator());
                }
                contextMenu.Items.Add(selectMenuItem);
                contextMenu.Items.Add(scriptMenu);
                contextMenu.Items.Add(new System.Windows.Controls.Separator());
                contextMenu.Items.Add(exportMenu);
                contextMenu.Items.Add(new System.Windows.Controls.Separator());
                // Refresh is placed last, after the export group.
                contextMenu.Items.Add(RefreshMenuItem);

                return contextMenu;
            }
        }
    }
}
