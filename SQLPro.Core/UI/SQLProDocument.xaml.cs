/*
 * Hosts the connection tree and the query tab controller side by side, and routes the tree's
 * commands to them. Command handlers are bound once in the constructor. Most handlers read
 * DatabaseTree.SelectedItem to find a connection, then open a tab through MainTabController or a
 * modal window owned by the host window. CSV export runs a SELECT * through the connection pool
 * inside a progress dialog, holds every row in memory, then writes the file. An update notice is
 * added as a single tree entry, either at construction or when the update helper raises its event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using CsvHelper;
using Jalsanix.Core;
using Jalsanix.Core.Business;
using Jalsanix.Core.Exporting;
using Jalsanix.Core.UI;
using Jalsanix.UWP;
using Newtonsoft.Json;
using Parago.Windows;
using SQLPro.Core.Business;
using SQLPro.Core.PreviewQueryWindow;
using SQLPro.Core.QueryLoader;
using SQLPro.Core.UI.ExecuteProcedure;

namespace SQLPro.Core.UI
{
    /// <summary>
    /// This is the main SQLPro window interface
    /// </summary>
    public partial class SQLProDocument : UserControl
    {
        /// <summary>
        /// Signature used to pass the tab controller's selected-tab change on to listeners outside
        /// this control.
        /// </summary>
        public delegate void SelectedTabChanged(SQLProMainTabController.SQLProMainTabItem newSelectedTab);
        public event SelectedTabChanged OnSelectedTabChanged;

        #region Constructors
        public SQLProDocument()
        {
            // Must run before anything below, because it creates DatabaseTree and
            // MainTabController from the XAML; touching DatabaseTree earlier would find null.
            this.InitializeComponent();

            // Setup our refresh command
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.RefreshCommand, OnRefreshCommand));

            // Setup our new query command
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.NewQueryCommand, OnNewQueryCommand));

            // Create and run query... ooh that looks exciting
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.CreateAndRunQueryCommand, OnCreateAndRunQueryCommand));

            // Create query query query command... hehehe
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.CreateQueryCommand, OnCreateQueryQueryCommand));

            // Open disconnect command to our document
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.DisconnectCommand, OnDisconnectCommand));

            // Export table as csv command
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.ExportTableAsCSVCommand, OnExportTableAsCSVCommand));

            // Alter table command
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.AlterTableCommand, OnAlterTableCommand));

            // Add Preview Query
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.PreviewQueryCommand, OnPreviewQueryCommand));

            // Add Update Version Command
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.UpdateVersionCommand, OnUpdateVersionCommand));

            // Execute Procedure
            this.CommandBindings.Add(new CommandBinding(SQLProDatabaseTreeEntryCommands.ExecuteProcedureCommand, OnExecuteProcedureCommand));

            // Setup connect as our blank space context menu
            this.DatabaseTree.BlankSpaceContextMenu = new ContextMenu();

            // Add connect option only
            this.DatabaseTree.BlankSpaceContextMenu.Items.Add(new MenuItem()
            {
                Header = "Connect...",
                Command = SQLProDatabaseTreeEntryCommands.ConnectCommand,
                CommandTarget = this
            });

            // Subscribing before checking IsUpdateAvailable means an update reported either before
            // or after construction reaches HandleUpdateAvailable; if both happen, its duplicate
            // check keeps only one notice.
            HSUpdateHelper.Instance.OnUpdateAvailable += HSUpdateHelper_UpdateAvailable;

            if (HSUpdateHelper.Instance.IsUpdateAvailable)
            {
                HandleUpdateAvailable();
            }
        }
        #endregion

        #region CommandHandlers
        /// <summary>
        /// Hands the download to the shared update helper; nothing in this control changes.
        /// </summary>
        void OnUpdateVersionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            HSUpdateHelper.Instance.LaunchDownload();
        }

        /// <summary>
        /// Shows a modal preview only while a connection tree entry is selected. The model comes
        /// from the command parameter via as, so a parameter of any other type reaches the window
        /// as null.
        /// </summary>
        void OnPreviewQueryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == this.DatabaseTree.SelectedItem)
            {
                return;
            }

            if (!(this.DatabaseTree.SelectedItem is SQLProDatabaseTreeEntry))
            {
                return;
            }

            Window previewQueryWindow = new HSPreviewQueryWindow(e.Parameter as SQLProPreviewQueryModel);

            // Giving the dialog the host window as owner keeps it above that window, and
            // ShowDialog blocks this handler until the dialog closes.
            previewQueryWindow.Owner = Window.GetWindow(this);
            previewQueryWindow.ShowDialog();
        }

        /// <summary>
        /// Same gating and modal pattern as the preview handler, with an
        /// SQLProExecuteProcedureModel taken from the command parameter.
        /// </summary>
        void OnExecuteProcedureCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == this.DatabaseTree.SelectedItem)
            {
                return;
            }

            if (!(this.DatabaseTree.SelectedItem is SQLProDatabaseTreeEntry))
            {
                return;
            }

            Window executeWindow = new SQLProExecuteProcedureWindow(e.Parameter as SQLProExecuteProcedureModel);

            executeWindow.Owner = Window.GetWindow(this);
            executeWindow.ShowDialog();
        }
        
        void OnAlterTableCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == this.DatabaseTree.SelectedItem)
            {
                return;
            }

            if (!(this.DatabaseTree.SelectedItem is SQLProDatabaseTreeEntry))
            {
                return;
            }

            Console.Write("Want to perform alter.");
        }

        /// <summary>
        /// Exports a whole table. The parameter holds the table's path parts; the user picks the
        /// file, separator and qualifier; then all rows are read through the connection pool and
        /// written by CSVExporter. Any exception from the query or the write ends in a message box.
        /// </summary>
        void OnExportTableAsCSVCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == this.DatabaseTree.SelectedItem)
            {
                return;
            }

            if (!(this.DatabaseTree.SelectedItem is SQLProDatabaseTreeEntry))
            {
                return;
            }

            // Its DBC is the connection the export query later runs on.
            var selectedTreeEntry = this.DatabaseTree.SelectedItem as SQLProDatabaseTreeEntry;

            IEnumerable<string> tablePath = e.Parameter as IEnumerable<string>;

            Window ownerWindow = Window.GetWindow(this);

            SaveFileDialogWithEncoding saveFileDialog = new SaveFileDialogWithEncoding();
            saveFileDialog.DefaultExt = ".csv";
            // The path parts joined with dots form the suggested name, e.g. ["dbo", "Users"] gives
            // dbo.Users.csv.
            saveFileDialog.FileName = string.Format("{0}.csv", string.Join(".", tablePath));
            saveFileDialog.Filter = "CSV documents (.csv)|*.csv";

            // The Windows Forms dialog needs a Win32 owner handle, taken here from the WPF window;
            // any result other than OK cancels the export with nothing written.
            if (saveFileDialog.ShowDialog(new WindowInteropHelper(ownerWindow).Handle) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            string separatorString = "";

            // Maps the dialog's separator choice to the text CSVExporter puts between fields.
            switch (saveFileDialog.Separator)
            {
                case FieldSeparator.Comma:
                    separatorString = ",";
                    break;
                case FieldSeparator.Semicolon:
                    separatorString = ";";
                    break;
                case FieldSeparator.Tab:
                    separatorString = "\t";
                    break;
            }


            // Double quote is the qualifier unless the dialog asks for single quotes.
            char quote = '"';

            switch (saveFileDialog.Qualifier)
            {
                case FieldQualifier.DoubleQuote:
                    quote = '"';
                    break;
                case FieldQualifier.SingleQuote:
                    quote = '\'';
                    break;
            }

            // Filled inside the progress block so the error can be reported once
            // ProgressDialog.Execute has returned.
            Exception exportException = null;

            // Let the user know. With a nice spinning progress wheel dialog.
            ProgressDialog.Execute(ownerWindow, "Exporting. Please wait.", () =>
            {
                try
                {
                    // Both are captured by the query block below and filled as it runs; every row
                    // is held in memory before the file is written.
                    IEnumerable<string> columnNames = null;
                    var rowData = new List<object[]>();

                    // Runs against the client the pool hands in; errorMessage is passed by ref
                    // through both ExecuteQuery and Next.
                    SQLProDatabaseConnectionPool.ExecuteQueryBlock executeBlock = (SQLProDatabaseClient client, ref string errorMessage) =>
                    {
                        // Execute our query and get back the query results
                        String query = String.Format("SELECT * FROM {0}",
                            client.DatabaseConnectionDetails.Escaper.EscapeTablePath(tablePath));

                        // Execute the query
                        var resultSet = client.ExecuteQuery(query, ref errorMessage);

                        // Column names come from the result set itself, so the header order
                        // matches the order of the row values.
                        columnNames = resultSet.ColumnNames;
                        int columnCount = columnNames.Count();

                        // Next returns false once the rows run out, which ends the read.
                        while (resultSet.Next(ref errorMessage))
                        {
                            // Capacity is preset to the column count so the list does not regrow
                            // for each row.
                            var row = new List<object>(columnCount);

                            for (int i = 0; i < columnCount; i++)
                            {
                                row.Add(resultSet.ObjectForColumnIndex((uint)i));
                            }

                            // Each row is stored as an array, the form rowData hands to
                            // CSVExporter.
                            rowData.Add(row.ToArray());
                        }
                    };

                    String errorOut = string.Empty;

                    // Passes the block to the pool for the selected entry's DBC; the block runs
                    // with a client for that connection.
                    SQLProDatabaseConnectionPool.ExecuteQuery(executeBlock, selectedTreeEntry.DBC, ref errorOut, true, false);
                    if (!string.IsNullOrEmpty(errorOut))
                        throw new Exception(errorOut);

                    CSVExporter csvExporter = new CSVExporter();
                    // Column names are handed over only when the user ticked IncludeColumnNames;
                    // otherwise null goes in their place.
                    csvExporter.ExportToFile(saveFileDialog.FileName, separatorString, quote, rowData, saveFileDialog.IncludeColumnNames ? columnNames : null);

                    // After a successful write, opens Explorer on the folder with the new file
                    // selected.
                    Launcher.LaunchExplorereAndSelectFiles(System.IO.Path.GetDirectoryName(saveFileDialog.FileName), new[] { saveFileDialog.FileName });
                }
                catch (Exception exc)
                {
                    HSLogHelper.LogError("Failed to load database.", exc);
                    exportException = exc;
                }
            });

            // Shown on the host window after the progress dialog has finished.
            if (null != exportException)
            {
                MessageBox.Show(ownerWindow, exportException.Message, string.Format("Failed to export"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// Acts on the tree's current selection; the command parameter is not read.
        /// </summary>
        void OnRefreshCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Now reload whatever tree node we have selected.
            this.DatabaseTree.ReloadSelectedTreeNode();
        }

        /// <summary>
        /// Removes whichever node is selected; the command parameter is not read.
        /// </summary>
        void OnDisconnectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Remove the selected tree node
            this.DatabaseTree.RemoveSelectedTreeNode();
        }

        /// <summary>
        /// Connection used for new tabs. It is the selected tree entry's DBC; otherwise the DBC of
        /// the first tree item other than the update notice when that item is a
        /// SQLProDatabaseTreeEntry; otherwise null. For
        /// example, with nothing selected and two connections in the tree, new queries go to the
        /// first one.
        /// </summary>
        private SQLProDBC CurrentDBC
        {
            get
            {

                 var selectedTreeEntry = this.DatabaseTree.SelectedItem;

                if(selectedTreeEntry is SQLProDatabaseTreeEntry)
                {
                    SQLProDatabaseTreeEntry treeNode = selectedTreeEntry as SQLProDatabaseTreeEntry;

                    return treeNode.DBC;
                }
                else
                {
                    var treeEntry = this.DatabaseTree.TreeItems.FirstOrDefault(t => !(t is SQLProUpdateAvailableDatabaseTreeEntry)); // Just take the first from the tree .. every where else we would need to fill the treeview now.
                    if (null != treeEntry && treeEntry is SQLProDatabaseTreeEntry)
                    {
                        var treeNode = (SQLProDatabaseTreeEntry)treeEntry;
                        
                        return treeNode.DBC;
                    }
                }

                return null;
            }

        }

        /// <summary>
        /// Opens an empty query tab on CurrentDBC, which may be null when the tree has no
        /// connection entry.
        /// </summary>
        void OnNewQueryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.MainTabController.AddQueryTab(CurrentDBC, null);
        }

        /// <summary>
        /// A string parameter opens a tab with that text; an HSQueryLoader opens one with true as
        /// the last argument. Null or any other type does nothing.
        /// </summary>
        void OnCreateAndRunQueryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (null != e.Parameter)
            {
                if (e.Parameter is string)
                {
                    this.MainTabController.AddQueryTab(CurrentDBC, e.Parameter as string);
                }
                else if (e.Parameter is HSQueryLoader)
                {
                    this.MainTabController.AddQueryTab(CurrentDBC, e.Parameter as HSQueryLoader, true);
                }
            }
        }

        /// <summary>
        /// Matches the create-and-run handler, except that an HSQueryLoader is passed with false;
        /// string parameters are handled the same way.
        /// </summary>
        void OnCreateQueryQueryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (null != e.Parameter)
            {
                if (e.Parameter is string)
                {
                    this.MainTabController.AddQueryTab(CurrentDBC, e.Parameter as string);
                }
                else if (e.Parameter is HSQueryLoader)
                {
                    this.MainTabController.AddQueryTab(CurrentDBC, e.Parameter as HSQueryLoader, false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds at most one update notice, always at the top of the tree, however many times it is
        /// called.
        /// </summary>
        void HandleUpdateAvailable()
        {
            if (this.DatabaseTree.TreeItems.Where(t => t is SQLProUpdateAvailableDatabaseTreeEntry).Count() > 0)
            {
                // We already have one of them,  skip.
                return;
            }

            var entry = new SQLProUpdateAvailableDatabaseTreeEntry(null);
            this.DatabaseTree.TreeItems.Insert(0, entry);
        }

        /// <summary>
        /// Raised by the shared update helper; forwards to the same duplicate-checking method the
        /// constructor uses.
        /// </summary>
        void HSUpdateHelper_UpdateAvailable(object sender, EventArgs e)
        {
            HandleUpdateAvailable();
        }

        private void DatabaseTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        #region Events From Main Window
        /// <summary>
        /// Sometimes we get an F11 from the main window
        /// </summary>
        public void HideShowDatabaseTree()
        {
            // An actual width of 1 or less means the tree is hidden. Star widths act as ratios:
            // with the control 1000 wide, showing gives 250* and 750*, a quarter of the width to
            // the tree; hiding gives 1* and 999*, leaving the tree a sliver.
            if (1 >= this.DatabaseTreeColumnDefinition.ActualWidth)
            {
                this.DatabaseTreeColumnDefinition.Width = new GridLength(250, GridUnitType.Star);
                this.MainTabColumnDefinition.Width = new GridLength(this.ActualWidth - 250, GridUnitType.Star);
            }
            else
            {
                this.DatabaseTreeColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
                this.MainTabColumnDefinition.Width = new GridLength(this.ActualWidth - 1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// The file opens in a tab tied to CurrentDBC.
        /// </summary>
        public void OpenQueryFile(string filePath)
        {
            this.MainTabController.OpenQueryFile(CurrentDBC, filePath);
        }

        /// <summary>
        /// Builds the connection's root node, expands it and starts loading its children before
        /// adding it to the end of the tree, so the node appears already open.
        /// </summary>
        public void AddConnectionDBC(SQLProDBC dbc)
        {
            SQLProDatabaseTreeEntry treeNode = dbc.CreateRootDatabaseTreeNode();

            // Set it to expanded
            treeNode.IsExpanded = true;

            // Start our load up immediately
            treeNode.BeginLoadChildEntries(false);

            // Add it to our database tree
            this.DatabaseTree.TreeItems.Add(treeNode);
        }

        /// <summary>
        /// Same effect as the new query command, for callers outside the command system.
        /// </summary>
        public void AddEmptyTab()
        {
            this.MainTabController.AddQueryTab(CurrentDBC, null);
        }

        /// <summary>
        /// This and the next three methods pass straight through to the tab controller.
        /// </summary>
        public void CloseCurrentTab()
        {
            this.MainTabController.CloseCurrentTab();
        }

        public void ShowServerDatabasePicker()
        {
            this.MainTabController.ShowServerDatabasePicker();
        }

        public void ShowHistoryWindow()
        {
            this.MainTabController.ShowHistoryWindow();
        }

        public void ExecuteCurrentTabQuery()
        {
            this.MainTabController.ExecuteCurrentTabQuery();
        }

        #region MainTabController
        /// <summary>
        /// Relays the tab controller's change to this control's subscribers; the null check covers
        /// the case with no subscribers.
        /// </summary>
        private void MainTabController_OnSelectedTabChanged(SQLProMainTabController.SQLProMainTabItem newSelectedTab)
        {
            if(null != this.OnSelectedTabChanged)
            {
                this.OnSelectedTabChanged(newSelectedTab);
            }
        }

        /// <summary>
        /// Lists one picker entry per distinct ConnectionId among the tree's root items, in tree
        /// order. Roots without a DBC or with an empty ConnectionId are skipped, and when two roots
        /// share an id the first wins. Each entry starts unselected, shows the Alias (or the Host
        /// when Alias is null), and lists database names only if the root implements
        /// ISQLProDatabaseTreeEntryListDatabases.
        /// </summary>
        private IEnumerable<SQLProServerDatabasePickerEntry> MainTabController_AllPossibleServerDatabasePickerEntries()
        {
            var serverDatabasePickerEntries = new List<SQLProServerDatabasePickerEntry>();

            foreach (var treeEntryBase in this.DatabaseTree.TreeItems)
            {
                if (null != treeEntryBase)
                {
                    SQLProDatabaseTreeEntry treeEntry = treeEntryBase as SQLProDatabaseTreeEntry;

                    if (null == treeEntry || null == treeEntry.DBC || string.IsNullOrEmpty(treeEntry.DBC.ConnectionId))
                    {
                        continue;
                    }
                    
                    // Let us check if we can find one.
                    var existingEntries = serverDatabasePickerEntries.Where(a => a.ConnectionId.Equals(treeEntry.DBC.ConnectionId));

                    // string.Equals above is ordinal, so ids that differ only in case produce
                    // separate entries.
                    if (0 < existingEntries.Count())
                    {
                        // We are done. Already exists.
                        continue;
                    }
                    var serverDatabasePickerEntry = new SQLProServerDatabasePickerEntry()
                    {
                        ConnectionId = treeEntry.DBC.ConnectionId,
                        IsSelected = false,
                        ServerDisplay = treeEntry.DBC.Alias ?? treeEntry.DBC.Host
                    };

                    if(treeEntry is ISQLProDatabaseTreeEntryListDatabases)
                    {
                        serverDatabasePickerEntry.DatabaseEntries = (treeEntry as ISQLProDatabaseTreeEntryListDatabases).PossibleDatabaseNames;
                    }

                    serverDatabasePickerEntries.Add(serverDatabasePickerEntry);
                }
            }

            return serverDatabasePickerEntries;
        }

        /// <summary>
        /// Returns the DBC of the first root whose ConnectionId equals the given id by ordinal
        /// comparison, or null when none matches or the id is null.
        /// </summary>
        private SQLProDBC MainTabController_DbcForConnectionId(string connectionId)
        {
            foreach (var treeEntryBase in this.DatabaseTree.TreeItems)
            {
                if (null != treeEntryBase)
                {
                    SQLProDatabaseTreeEntry treeEntry = treeEntryBase as SQLProDatabaseTreeEntry;

                    if (null == treeEntry || null == treeEntry.DBC || string.IsNullOrEmpty(treeEntry.DBC.ConnectionId))
                    {
                        continue;
                    }

                    if(!treeEntry.DBC.ConnectionId.Equals(connectionId))
                    {
                        continue;
                    }
                    
                    return treeEntry.DBC;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike CurrentDBC, this uses only the selection and returns null instead of falling back
        /// to the first tree item.
        /// </summary>
        private SQLProDBC MainTabController_OnDBCFromDatabaseTree()
        {
            var selectedTreeEntry = this.DatabaseTree.SelectedItem;

            if(null == selectedTreeEntry)
            {
                return null;
            }

            var treeEntry = selectedTreeEntry as SQLProDatabaseTreeEntry;

            if(null == treeEntry)
            {
                return null;
            }

            return treeEntry.DBC;
        }
        #endregion
        #endregion
    }
}
