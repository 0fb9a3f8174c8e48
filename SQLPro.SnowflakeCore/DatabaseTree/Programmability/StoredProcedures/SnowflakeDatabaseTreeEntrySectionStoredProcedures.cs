/*
 * Builds the Stored Procedures folder of the database tree and the leaf node for each procedure.
 * Expanding the folder calls BeginLoadChildEntries, which clears the children, runs a
 * procedure-listing query on a pooled connection in a long-running task, then returns to the UI
 * dispatcher to add either the procedure nodes or a single error node. The folder also listens for
 * the procedure-removed notification, which a leaf's drop confirmation raises after a successful
 * drop, so a dropped procedure disappears without a reload. Each leaf builds its context menu on
 * request, with script, modify and drop actions driven by the procedure query loaders.
 */
using SQLPro.Core.Business;
using SQLPro.Core.PreviewQueryWindow;
using SQLPro.SnowflakeCore.QueryLoaders.StoredProcedures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SQLPro.SnowflakeCore.DatabaseTree.Programmability.StoredProcedures
{
    /// <summary>
    /// Stored procedures entry section
    /// </summary>
    public class SnowflakeDatabaseTreeEntrySectionStoredProcedures : SQLProDatabaseTreeEntry
    {
        public override sealed bool CanHaveChildren { get { return true; } }
        public override string DisplayName { get { return "Stored Procedures"; } }
        public override sealed string Identifier { get { return this.GetType().Name + "StoredProcedures"; } }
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

        public SnowflakeDatabaseTreeEntrySectionStoredProcedures(SQLProDBC dbc)
                : base(dbc)
        {
            // The event is static and this class never removes the handler, so from here on the
            // notification helper holds a reference to this node.
            SQLProNotificationHelper.OnProcedureWasRemoved += SQLProNotificationHelper_OnProcedureWasRemoved;
        }

        void SQLProNotificationHelper_OnProcedureWasRemoved(SQLProDBC dbc, IEnumerable<string> procedurePath)
        {
            // Notifications are shared by all connections, so only those for this node's DBC are
            // handled.
            if (!dbc.Equals(DBC)) return;

            // Paths are compared element by element: a removed path {"P1"} removes the child whose
            // ProcedurePath is {"P1"}, and a path that matches nothing leaves the children
            // unchanged.
            var entry = Children.OfType<SnowflakeDatabaseTreeEntryStoredProcedure>().Where(p => p.ProcedurePath.SequenceEqual(procedurePath)).FirstOrDefault();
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

            // A load already in progress is not restarted, even when forceReload is true; the flag
            // is cleared only in the dispatcher callback.
            if (IsLoadingChildEntires) return;

            // The flag is set before the children are cleared, so the folder shows empty from here
            // until the callback fills it.
            IsLoadingChildEntires = true;
            // Remove all the children first.
            Children.Clear();

            // LongRunning asks for a dedicated thread, which keeps the blocking database call off
            // the UI thread.
            Task.Factory.StartNew(
            () => {
                var entries = new List<SnowflakeDatabaseTreeEntryStoredProcedure>();

                SQLProDatabaseConnectionPool.ExecuteQueryBlock blockToExecute = (SQLProDatabaseClient client, ref string errorMessage) =>
                {
                    // Cleared on entry so that each run of the block starts from an empty list.
                    entries.Clear();

                    // Fetch the stored procedures
                    var query = "SHOW PROCEDURE STATUS WHERE Db = DATABASE();";

                    // ExecuteQuery and Next both report failures through errorMessage.
                    var resultSet = client.ExecuteQuery(query, ref errorMessage);
                    while (resultSet.Next(ref errorMessage))
                    {
                        // The name is read from the column headed Name when that header exists,
                        // and from position 1 otherwise, so either result layout yields the
                        // procedure name.
                        string name = string.Empty;
                        // Make sure the "name" is there
                        if (resultSet.ColumnNames.Contains("Name"))
                        {
                            // Do a pre 2.0 style fetch
                            name = resultSet.StringForColumn("Name");
                        }
                        else
                        {
                            // Else we do a 2.0 style fetch
                            name = resultSet.StringForColumnIndex(1);
                        }

                        // Rows with a null or empty name are skipped; every other row becomes a
                        // one-element path holding only the name.
                        if (!string.IsNullOrEmpty(name))
                        {
                            SnowflakeDatabaseTreeEntryStoredProcedure childEntry
                               = new SnowflakeDatabaseTreeEntryStoredProcedure(DBC, new string[] { name });

                            entries.Add(childEntry);
                        }
                    }
                };

                string error = string.Empty;
                SQLProDatabaseConnectionPool.ExecuteQuery(blockToExecute, DBC, ref error, true, false);

                // Tree children are changed on the UI dispatcher, not on the task thread.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    () =>
                    {
                        // Flag as having loaded
                        this.hasLoaded = true;

                        // A non-empty error takes precedence: only an error node is shown, and any
                        // rows read before the failure are discarded.
                        if (!string.IsNullOrEmpty(error))
                        {
                            var errorEntry = new SQLProErrorTreeEntry(DBC, error);
                            Children.Add(errorEntry);
                        }
                        else
                        {
                            if (entries != null)
                                foreach (var child in entries)
                                {
                                    Children.Add(child);
                                }
                        }

                        // Cleared only after the children are added, so a reload requested in the
                        // meantime is ignored rather than interleaved with this one.
                        IsLoadingChildEntires = false;
                    }));
            }, TaskCreationOptions.LongRunning);
        }
    }

    /// <summary>
    /// Leaf node for one procedure. ProcedurePath both matches removal notifications and is passed
    /// to every script loader.
    /// </summary>
    public class SnowflakeDatabaseTreeEntryStoredProcedure : SQLProDatabaseTreeEntry
    {
        public IEnumerable<string> ProcedurePath { get; internal set; }

        /// <summary>
        /// Stored Procedures cannot have children at this time
        /// </summary>
        public override sealed bool CanHaveChildren { get { return false; } }

        public override sealed string DisplayName
        {
            get
            {
                // With a non-empty path the last element is shown, so {"S","P"} displays "P"; an
                // empty path joins to an empty string.
                var snowflakeDbc = (SQLPro.SnowflakeCore.Business.SnowflakeDatabaseConnectionDetails)DBC;
                if (snowflakeDbc != null && ProcedurePath.Count() != 0)
                {
                    return ProcedurePath.Last();
                }

                return String.Join(".", ProcedurePath);
            }
        }

        public override string Image { get { return PathForImageName("DatabaseTree-StoredProcedure.png"); } }

        public override sealed ContextMenu ContextMenu
        {
            get
            {
                // New loaders are created each time the menu is requested, each bound to the
                // current ProcedurePath.
                var scriptCreateProcedureLoader = new SnowflakeScriptCreateStoredProcedureQueryLoader(ProcedurePath);
                var scriptDropProcedureLoader = new SnowflakeScriptDropStoredProcedureQueryLoader(ProcedurePath);
                var scriptDropAndCreateProcedureLoader = new SnowflakeScriptDropAndCreateStoredProcedureQueryLoader(ProcedurePath);

                System.Windows.Controls.MenuItem scriptMenu = new System.Windows.Controls.MenuItem() { Header = "Script as" };
                scriptMenu.Items.Add(new MenuItem() { Header = "CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = scriptCreateProcedureLoader });
                scriptMenu.Items.Add(new MenuItem() { Header = "DROP", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = scriptDropProcedureLoader });
                scriptMenu.Items.Add(new MenuItem() { Header = "DROP and CREATE", Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand, CommandParameter = scriptDropAndCreateProcedureLoader });

                // Drop procedure menu item
                SQLProPreviewQueryModel previewDropProcedureCommand = new SQLProPreviewQueryModel()
                {
                    QueryLoader = new SnowflakeScriptDropStoredProcedureQueryLoader(ProcedurePath),
                    Title = "Drop procedure",
                    InformationText = string.Format("Are you sure that you would like to drop the procedure `{0}`? Once it has been dropped, it cannot be recovered.",
                            String.Join(".", ProcedurePath)),
                    AcceptTitle = "Drop procedure",
                    ProgressTitle = "Dropping procedure",
                    DBC = DBC,
                    OnQueryExecutedSuccessfully = () =>
                    {
                        // Runs only after the drop query succeeds. Raising the removal lets the
                        // Stored Procedures folder remove this node.
                        SQLProNotificationHelper.RaiseProcedureWasRemoved(DBC, ProcedurePath);
                    }
                };

                // Modify opens the DROP and CREATE script, using the same loader instance as the
                // matching Script as entry.
                System.Windows.Controls.MenuItem editMenu = new System.Windows.Controls.MenuItem()
                {
                    Header = "Modify",
                    Command = SQLProDatabaseTreeEntryCommands.CreateQueryCommand,
                    CommandParameter = scriptDropAndCreateProcedureLoader
                };

                System.Windows.Controls.MenuItem dropProcedureMenu = new System.Windows.Controls.MenuItem()
                {
                    Header = "Drop procedure...",
                    Command = SQLProDatabaseTreeEntryCommands.PreviewQueryCommand,
                    CommandParameter = previewDropProcedureCommand
                };
                
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Items.Add(NewQueryMenuItem);
                contextMenu.Items.Add(new System.Windows.Controls.Separator());
                // Connections with read-only intent get no Modify or Drop items; New Query and
                // Script as remain available.
                if (!DBC.IsReadOnlyIntent)
                {
                    contextMenu.Items.Add(editMenu);
                    contextMenu.Items.Add(dropProcedureMenu);
                    contextMenu.Items.Add(new System.Windows.Controls.Separator());
                }
                contextMenu.Items.Add(scriptMenu);

                return contextMenu;
            }
        }

        public override sealed string Identifier { get { return this.GetType().Name + "Procedure"; } }
        public override sealed string StyleName { get { return "imageAndLabelTemplate"; } }

        public SnowflakeDatabaseTreeEntryStoredProcedure(SQLProDBC dbc,
            IEnumerable<string> procedurePath)
                : base(dbc)
        {
            // The path is stored as given, with no copy and no check for empty.
            this.ProcedurePath = procedurePath;
        }
    }
}
