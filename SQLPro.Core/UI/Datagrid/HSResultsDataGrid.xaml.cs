/*
 * Shows the rows of one database result set in a WPF DataGrid (ActualDataGrid) inside a user
 * control. It copies selected cells to the clipboard as CSV, exports every row to a CSV file, and
 * lets cells be edited once key details for the result set arrive. Static notifications from
 * SQLProResultSetQueryDetailsHelper are filtered by connection, helper and result set ids. They
 * mark primary-key and foreign-key columns, and the primary-key one creates the update helper that
 * makes the grid editable. Edits pass from BeginningEdit, which snapshots the row, to
 * CellEditEnding, which records real changes and shows the changes bar in row 1 of WrappingGrid.
 * That bar's buttons discard, preview or apply the changes, and Loaded and Unloaded add and remove
 * the outside subscriptions.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using Jalsanix.Core.Models;
using System.Collections.Generic;
using Jalsanix.Core.Extensions;
using MouseHorizontalWheel = Jalsanix.Core.Extensions.MouseHorizontalWheel;
using System.Collections.ObjectModel;
using CsvHelper.Configuration;
using System.Globalization;
using System.IO;
using CsvHelper;
using SQLPro.Core.Business;
using System.Linq;
using Jalsanix.Core.UI;
using Jalsanix.Core;
using Jalsanix.Core.Exporting;
using SQLPro.Core.PreviewQueryWindow;
using System.Windows.Interop;
using Jalsanix.UWP;
using SQLPro.Core.Business.EditResults;
using SQLPro.Core.Business.QueryLoader;
using SQLPro.Core.Helpers;
using Jalsanix.Icons.SVG.SQLPro;
using System.ComponentModel;
using System.Threading;
using static SQLPro.Core.Business.SQLProDatabaseConnectionPool;
using SQLPro.Core.QueryLoader;

namespace SQLPro.Core.UI.Datagrid
{
    public partial class HSResultsDataGrid : UserControl
    {
        #region Public Parameters

        /// <summary>
        /// Filled by the primary-key notification; CellEditEnding cancels every edit while this is
        /// null or empty.
        /// </summary>
        public IEnumerable<string> PrimaryKeyColumns
        {
            get; set;
        }

        /// <summary>
        /// Used as the header row of the file export when the user asks for column names; otherwise
        /// null is passed to the exporter.
        /// </summary>
        public IEnumerable<string> ColumnNames
        {
            get; set;
        }

        public string TableName
        {
            get; set;
        }

        /// <summary>
        /// Set once in the constructor. Its ConnectionId filters notifications, its Escaper
        /// compares edited values, and it is handed to every query run from this grid.
        /// </summary>
        public SQLProDBC DBC
        {
            get; private set;
        }

        /// <summary>
        /// RESULT SET used to populate grid
        /// </summary>
        public HSDatabaseResultSetHelper ResultSetHelper { get; set; }
        /// <summary>
        /// Its Id must match a notification's result set id. The update helper is built over it,
        /// and discarding changes writes original values back into it.
        /// </summary>
        public HSDatabaseResultSet ResultSet { get; set; }
        #endregion

        #region Static Parameters
        // Initial width for the column in its relation to the window width
        public const double ColumnInitialMaxWidth = 500.00;
        #endregion

        #region updateHelper
        // Keep track of the item we are editing and all updates
        HSResultSetUpdateValueHelper updateHelper = null;
        #endregion

        #region editingRowValues
        // Contains the values of all cells during an edit...
        IList<object> editingRowValues;
        #endregion

        #region loadedEventFired
        // To determine whether the actual dataGrid.Loaded event
        // was properly fired.
        bool loadedEventFired = false;

        // The theme when the grid was last unloaded, to show a change made while it was away
        Jalsanix.Core.ApplicationTheme unloadedTheme;
        #endregion

        #region Constructor

        /// <summary>
        /// The grid starts read-only with cell-level selection. Editing is switched on only later
        /// by the primary-key notification, through the subscriptions made at the end of this
        /// constructor.
        /// </summary>
        public HSResultsDataGrid(SQLProDBC dbc)
        {
            InitializeComponent();
            this.DBC = dbc;
            this.Loaded += HSResultsDataGrid_Loaded;
            this.Unloaded += HSResultsDataGrid_Unloaded;

            // Horizontal wheel input is routed to MouseHorizontalWheel_Scroll, which moves the
            // first ScrollViewer found inside this control.
            MouseHorizontalWheel.MouseHorizontalWheelEnabler.AddMouseHorizontalWheelHandler(this, MouseHorizontalWheel_Scroll);

            // With two alternation indexes, rows alternate between index 0 and 1, so row styles
            // can stripe them.
            this.ActualDataGrid.AlternationCount = 2;
            // Do not allow resizing of rows
            this.ActualDataGrid.CanUserResizeRows = false;
            // Do not allow user to add rows
            this.ActualDataGrid.CanUserAddRows = false;
            // Read-only until primary keys are known, because CellEditEnding has nothing to key an
            // update on before then.
            this.ActualDataGrid.IsReadOnly = true;
            // Cell selection makes SelectedCells the unit that copy and Enter-key navigation work
            // on, rather than whole rows.
            this.ActualDataGrid.SelectionUnit = DataGridSelectionUnit.Cell;
            this.BorderThickness = new Thickness(0);
            this.ActualDataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.ActualDataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.VerticalAlignment = VerticalAlignment.Top;

            // Fixed 30-pixel header and row heights are what CalculatedMaxHeight relies on. For
            // example, 10 rows give 30 + 10 × 30 = 330.
            this.ActualDataGrid.ColumnHeaderHeight = 30;
            this.ActualDataGrid.RowHeight = 30;

            // Now handle the main grid.
            CommandBinding copyBinding = new CommandBinding(ApplicationCommands.Copy,
                OnCopyExecute, OnCanCopy);
 
            // Binding Copy on the inner grid routes Ctrl+C to OnCopyExecute. OnCanCopy always
            // enables it, so an empty selection is reported by a beep inside CopySelection.
            this.ActualDataGrid.CommandBindings.Add(copyBinding);

            // The context menu holds Copy, a separator and an Export submenu whose only entry,
            // CSV, opens the file export.
            var menuItemExport = new MenuItem { Header = "Export" };
            var menuItemExportCsv = new MenuItem { Header = "CSV" };

            menuItemExportCsv.Click += ExportCSVMenuItem_Click;
            menuItemExport.Items.Add(menuItemExportCsv);

            ContextMenu contextMenu = new ContextMenu();

            MenuItem menuItemCopy = new MenuItem
            {
                Header = "Copy",
                InputGestureText = "Ctrl+C"
            };

            // The menu item calls the copy command handler directly with null arguments;
            // OnCopyExecute reads only preferences, not its arguments.
            menuItemCopy.Click += (sender, e) =>
            {
                OnCopyExecute(sender, null);
            };

            contextMenu.Items.Add(menuItemCopy);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(menuItemExport);
            this.ContextMenu = contextMenu;

            // These two handlers work as a pair: BeginningEdit keeps the row's values before
            // editing, and CellEditEnding compares against them.
            this.ActualDataGrid.BeginningEdit += HSResultsDataGrid_BeginningEdit;
            this.ActualDataGrid.CellEditEnding += HSResultsDataGrid_CellEditEnding;

            // Register for notifications if a query details are returned
            SQLProResultSetQueryDetailsHelper.OnForeignkeysLoaded += SQLProResultSetQueryDetailsHelper_OnForeignkeysLoaded;
            // Each grid subscribes to these static events, so every open grid hears every
            // notification and IsNotificationForThisGrid picks out its own.
            SQLProResultSetQueryDetailsHelper.OnPrimaryKeysLoaded += SQLProResultSetQueryDetailsHelper_OnPrimaryKeysLoaded;

            // A theme change refreshes the items so that theme-dependent bindings in the cell
            // templates are evaluated again.
            Jalsanix.Core.ApplicationPrefereces.Instance.OnApplicationThemeUpdated += Instance_OnApplicationThemeUpdated;
       }
        #endregion

        #region Passthrough methods/objects TO ActualDataGrid
        /// <summary>
        /// Read-only pass-through used by CalculatedMaxHeight.
        /// </summary>
        public double ColumnHeaderHeight
        {
            get
            {
                return ActualDataGrid.ColumnHeaderHeight;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.DataGridColumn> Columns
        { 
            get
            {
                return this.ActualDataGrid.Columns;
            }
        }

        /// <summary>
        /// Toggles editing for the whole inner grid. Columns keep their own IsReadOnly flags, which
        /// the primary-key handler clears separately.
        /// </summary>
        public new bool IsReadOnly
        {
            get
            {
                return this.ActualDataGrid.IsReadOnly;
            }
            set
            {
                this.ActualDataGrid.IsReadOnly = value;
            }
        }

        public ItemCollection Items
        {
            get
            {
                return this.ActualDataGrid.Items;
            }
        }

        /// <summary>
        /// DiscardChangesButton_Click and ActualDataGrid_PreviewKeyDown cast this to
        /// IList&lt;HSDatabaseResultSetRow&gt;, and the export enumerates it as such rows, so the
        /// assigned source must fit both uses.
        /// </summary>
        public new IEnumerable ItemsSource
        {
            get
            {
                return this.ActualDataGrid.ItemsSource;
            }
            set
            {
                this.ActualDataGrid.ItemsSource = value;
            }
        }
        #endregion

        #region RefreshWithSelection
        /// <summary>
        /// Only calls Items.Refresh, which rebuilds the row views so bindings and converters read
        /// their values again; no selection is saved or restored here.
        /// </summary>
        private void RefreshWithSelection()
        {
            Items.Refresh();
        }
        #endregion

        #region Instance_OnApplicationThemeUpdated
        /// <summary>
        /// Raised by the preferences singleton; subscribed only while the grid is loaded.
        /// </summary>
        private void Instance_OnApplicationThemeUpdated(Jalsanix.Core.ApplicationPrefereces sender)
        {
            RefreshWithSelection();
        }
        #endregion

        #region HSResultsDataGrid_BeginningEdit

        /// <summary>
        /// Copies the current cell's row values before editing starts, so CellEditEnding can find
        /// the pre-edit value of the edited column.
        /// </summary>
        void HSResultsDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // With nothing selected no snapshot is taken, and editingRowValues keeps whatever it
            // held before.
            if(0 == ActualDataGrid.SelectedCells.Count)
            {
                return;
            }

            var rowIndex = e.Row.GetIndex();
            var columnIndex = Columns.IndexOf(e.Column);

            // The row is taken from CurrentCell, not from e.Row. Copying into a new list keeps the
            // snapshot unchanged when the row's own values change later.
            this.editingRowValues = new List<object>(((HSDatabaseResultSetRow)ActualDataGrid.CurrentCell.Item).Values);

            // hide the relevant button in the column cell for user who are
            // NOT using mouse to open/edit row. like keypad user
            DataGridCell cell = Jalsanix.Core.Extensions.DataGridExtensions.GetCell(ActualDataGrid, rowIndex, columnIndex);
            // ContentGrid is the named grid inside the cell template; without it the button
            // columns are left as they are.
            var grid = VisualTreeHelpers.FindChild<Grid>(cell, "ContentGrid");
            if (grid == null)
                return;

            // Passing isMouseActive false collapses both button columns to 0 width, so an edit
            // started from the keyboard hides the cell's buttons.
            UpdateGridButtons(grid, false, cell.IsEditing, false);
        }
        #endregion

        #region HSResultsDataGrid_CellEditEnding
        /// <summary>
        /// The checks run in order: cancelled edit, sender type, known primary keys, row item type,
        /// editor type, then unchanged value. Only an edit that passes them all is recorded in the
        /// update helper and marked in the cell.
        /// </summary>
        void HSResultsDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if(e.EditAction == DataGridEditAction.Cancel)
            {
                return;
            }

            if(!(sender is DataGrid))
            {
                e.Cancel = true;
                return;
            }

            DataGrid dataGrid = (DataGrid)sender;

            // Editing needs the key columns that OnPrimaryKeysLoaded supplies. Until then the
            // whole row edit is cancelled and a warning is logged.
            if(null == PrimaryKeyColumns || PrimaryKeyColumns.Count()== 0)
            {
                HSLogHelper.LogWarningFormat("tableDataGrid_CellEditEnding - Unable to edit. No primary keys specified.");
                e.Cancel = true;
                dataGrid.CancelEdit(DataGridEditingUnit.Row);
                return;
            }

            // rowIndex is the row's position in the view; it is used only to find the visual cell.
            // The update itself is keyed by the row's ResultSetRowIndex.
            var rowIndex = e.Row.GetIndex();
            var columnIndex = Columns.IndexOf(e.Column);

            // Now get the rowDataitem
            HSDatabaseResultSetRow rowDataItem = dataGrid.CurrentCell.Item as HSDatabaseResultSetRow;
            if (null == rowDataItem)
            {
                HSLogHelper.LogWarningFormat("tableDataGrid_CellEditEnding - Editing item is not a rowDataItem.");
                e.Cancel = true;
                dataGrid.CancelEdit(DataGridEditingUnit.Row);
                return;
            }

            // The original value comes from the snapshot at the same column position, so
            // BeginningEdit must have run for this row.
            var origionalValue = editingRowValues[columnIndex];
            object newValue = null;

            // Only TextBox editors are supported, and the new value is always the typed string;
            // any other editor cancels the row edit.
            if(e.EditingElement is TextBox)
            {
                newValue = ((TextBox)e.EditingElement).Text;
            }
            else
            {
                HSLogHelper.LogWarningFormat("tableDataGrid_CellEditEnding - Unknown editing element type ({0}).",
                    e.EditingElement.GetType().ToString());
                e.Cancel = true;
                dataGrid.CancelEdit(DataGridEditingUnit.Row);
                return;
            }

            // Both values pass through the connection's escaper, so the original value and the
            // typed text are compared as escaped output rather than as raw objects of different
            // types.
            var origionalEscapedValue = DBC.Escaper.EscapeColumnValue(origionalValue, SQLEscaperObjectType.Unknown);
            var newEscapedValue = DBC.Escaper.EscapeColumnValue(newValue, SQLEscaperObjectType.Unknown);

            // The == operator on object compares references, so the second test compares string
            // contents. If they are equal nothing changed, and the edit is cancelled without
            // recording anything.
            if (origionalEscapedValue == newEscapedValue || 
                (origionalEscapedValue is string && newEscapedValue is string && ((string)origionalEscapedValue).Equals((string)newEscapedValue)))
            {
                e.Cancel = true;
                dataGrid.CancelEdit(DataGridEditingUnit.Row);
                return;
            }

            // Row 1 of WrappingGrid holds the changes bar. A height of 30 shows it; discarding and
            // a successful apply set it back to 0.
            WrappingGrid.RowDefinitions[1].Height = new GridLength(30);
            // A cell is identified by its column position and the row's index in the result set,
            // both passed as unsigned values.
            updateHelper.SetCellValue(newValue, origionalValue, (uint)columnIndex, rowDataItem.ResultSetRowIndex);

            // Rewrites the bar's text from the helper's update and insert counts, which now
            // include this change.
            UpdateChangesLabel();

            DataGridCell cell = Jalsanix.Core.Extensions.DataGridExtensions.GetCell(dataGrid, rowIndex, columnIndex);
            // Shows the modified marker image in this cell, now that the helper reports it as
            // modified.
            UpdateDisplayModified(cell);
            // SetTooltipForCell only fills an empty tooltip, so clearing it makes the next hover
            // show the new value.
            cell.ToolTip = null;
        }
        #endregion

        #region UpdateChangesLabel
        /// <summary>
        /// For 2 updates and 1 insert the text is "Performing 2 updates and inserting 1 row."; for
        /// 1 update only it is "Performing 1 update.". For 3 inserts only, "inserting 3 rows." goes
        /// through the first-letter extension. With no changes the text is just ".".
        /// </summary>
        private void UpdateChangesLabel()
        {
            var changeStatements = new List<string>();

            if (0 != updateHelper.NumberOfUpdates)
            {
                var updateStatementString = string.Format(
                    "Performing {0} update{1}",
                    this.updateHelper.NumberOfUpdates,
                    1 == this.updateHelper.NumberOfUpdates ? "" : "s");

                changeStatements.Add(updateStatementString);
            }

            if (0 != updateHelper.NumberOfInserts)
            {
                var insertStatementString = string.Format(
                    "inserting {0} row{1}",
                    this.updateHelper.NumberOfInserts,
                    1 == this.updateHelper.NumberOfInserts ? "" : "s");

                changeStatements.Add(insertStatementString);
            }

            var labelText = string.Join(" and ", changeStatements);
            labelText += ".";
            labelText = labelText.FirstLetterToUpperCaseOrConvertNullToEmptyString();
            this.ChangesTextBlock.Text = labelText;

        }
        #endregion

        #region IsNotificationForThisGrid
        // Determines whether the passed in params are for us.
        bool IsNotificationForThisGrid(string resultSetHelperId,
            string resultSetId, SQLProDBC dbc)
        {
            // Any null object, empty connection id or mismatch rejects the notification.
            // Connection ids are compared with string Equals, and the helper and result set ids by
            // string value.
            if (
                null == this.DBC
                || null == dbc
                || string.IsNullOrEmpty(this.DBC.ConnectionId)
                || string.IsNullOrEmpty(dbc.ConnectionId)
                || !this.DBC.ConnectionId.Equals(dbc.ConnectionId)
                || null == this.ResultSetHelper || this.ResultSetHelper.Id != resultSetHelperId
                || null == this.ResultSet || this.ResultSet.Id != resultSetId
            )
            {
                return false;
            }
            return true;
        }
        #endregion

        #region SQLProResultSetQueryDetailsHelper_OnPrimaryKeysLoaded
        /// <summary>
        /// Called by SQLProResultSetQueryDetailsHelper when it finishes loading the primary keys for
        /// a given query.
        /// </summary>
        /// <param name="tablePath"></param>
        /// <param name="primaryKeyColumnNames"></param>
        /// <param name="resultSetHelperId"></param>
        /// <param name="resultSetId"></param>
        /// <param name="dbc"></param>
        void SQLProResultSetQueryDetailsHelper_OnPrimaryKeysLoaded(IEnumerable<string> tablePath, IEnumerable<string> primaryKeyColumnNames,
            string resultSetHelperId, string resultSetId, SQLProDBC dbc)
        {
            // The same static event reaches every open grid; this check stops one grid from taking
            // another result set's keys.
            if (!IsNotificationForThisGrid(resultSetHelperId, resultSetId, dbc))
            {
                return;
            }

            // Once stored, these keys let CellEditEnding accept edits.
            this.PrimaryKeyColumns = primaryKeyColumnNames;
            // Set the primary keys first
            foreach (HSResultsDataGridTextColumn column in this.Columns.OfType<HSResultsDataGridTextColumn>())
            {
                var headerName = string.Empty;

                if (!string.IsNullOrEmpty(column.ColumnName))
                {
                    headerName = column.ColumnName ?? string.Empty;
                    // A column is flagged only when its name exactly equals a key name. Columns
                    // that do not match keep whatever IsPrimaryKey value they already had.
                    if (this.PrimaryKeyColumns?.Where(c => c.Equals(headerName)).FirstOrDefault() != null)
                    {
                        column.IsPrimaryKey = true;
                    }
                }
            }

            // A new update helper replaces any earlier one, along with the changes it held, and
            // targets the table path given by the notification.
            this.updateHelper = new HSResultSetUpdateValueHelper(this.ResultSet, this.DBC, tablePath.ToList());

            // Both the grid and each text column must stop being read-only before cells can enter
            // edit mode.
            this.IsReadOnly = false;
            foreach(HSResultsDataGridTextColumn column in this.Columns.OfType<HSResultsDataGridTextColumn>())
            {
                column.IsReadOnly = false;
            }

            // Refreshing lets the cell templates show the new primary-key flags and editable
            // state.
            this.Items.Refresh();
        }
        #endregion

        #region SQLProResultSetQueryDetailsHelper_OnForeignkeysLoaded
        /// <summary>
        /// Called by SQLProResultSetQueryDetailsHelper when it finishes loading the ForeignKeys for
        /// a given query.
        /// </summary>
        /// <param name="foreignKeys"></param>
        /// <param name="resultSetHelperId"></param>
        /// <param name="resultSetId"></param>
        /// <param name="dbc"></param>
        void SQLProResultSetQueryDetailsHelper_OnForeignkeysLoaded(IEnumerable<SQLProResultsForeignKeyModel> foreignKeys,
            string resultSetHelperId, string resultSetId, SQLProDBC dbc)
        {
            // Filtered the same way as the primary-key notification, so only this grid's result
            // set is affected.
            if (!IsNotificationForThisGrid(resultSetHelperId, resultSetId, dbc))
            {
                return;
            }

            bool refreshAfterwards = false;

            foreach (HSResultsDataGridTextColumn column in this.Columns.OfType<HSResultsDataGridTextColumn>())
            {
                var headerName = string.Empty;

                if (!string.IsNullOrEmpty(column.ColumnName))
                {
                    headerName = column.ColumnName ?? string.Empty;

                    foreach(SQLProResultsForeignKeyModel foreignKey in foreignKeys)
                    {
                        // A column gets a foreign key when any of that key's mappings has a
                        // LocalColumn exactly equal to the column name. If several keys match, the
                        // last one enumerated stays, because each match overwrites the column's
                        // ForeignKey.
                        if (foreignKey.ColumnMapping.Where((SQLProResultsForeignKeyColumnMapModel cm) => { return cm.LocalColumn.Equals(headerName); }).FirstOrDefault() != null)
                        {
                            column.ForeignKey = foreignKey;
                            refreshAfterwards = true;
                        }
                    }
                }
            }

            // Items are refreshed only when at least one column was assigned a key, so the
            // foreign-key button can appear.
            if(refreshAfterwards)
            {
                this.Items.Refresh();
            }
        }
        #endregion

        #region HSResultsDataGrid_Loaded
        /// <summary>
        /// The first Loaded sizes the columns. Later Loaded events, after an Unloaded, only restore
        /// subscriptions and state and leave widths alone.
        /// </summary>
        void HSResultsDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.loadedEventFired)
            {
                // Shown again: take back what HSResultsDataGrid_Unloaded released, ask again for
                // keys that may have come meanwhile and show a theme that may have changed
                SQLProResultSetQueryDetailsHelper.OnForeignkeysLoaded += SQLProResultSetQueryDetailsHelper_OnForeignkeysLoaded;
                SQLProResultSetQueryDetailsHelper.OnPrimaryKeysLoaded += SQLProResultSetQueryDetailsHelper_OnPrimaryKeysLoaded;
                Jalsanix.Core.ApplicationPrefereces.Instance.OnApplicationThemeUpdated += Instance_OnApplicationThemeUpdated;
                foreach (var col in this.Columns)
                {
                    // The same handler delegate that Unloaded removes is added again for every
                    // current column.
                    DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn)).AddValueChanged(col, ColumnWidthPropertyChanged);
                }
                // Only the primary-key handler creates updateHelper, so null means this grid never
                // became editable and key details are requested again.
                if (null == this.updateHelper)
                {
                    SQLProResultSetQueryDetailsHelper.BeginLoadingQueryDetails(this.ResultSetHelper, this.ResultSet, this.DBC);
                }
                // unloadedTheme was recorded by Unloaded; a different current theme means the rows
                // were drawn with a stale theme.
                if (this.unloadedTheme != Jalsanix.Core.ApplicationPrefereces.Instance.ApplicationTheme)
                {
                    RefreshWithSelection();
                }
                return;
            }

            // Example: a control 1000 wide with columns measured at 100, 600 and 150 totals 850.
            // Only the 600 column reaches 500, so it gets all 150 spare units and becomes 750
            // while the others keep 100 and 150 as star weights. If no column reaches 500, the
            // spare space is split evenly across all columns.
            this.loadedEventFired = true;

            var userControlWidth = this.ActualWidth;
            var totalColumnWidth = 0.00;

            List<DataGridColumn> columnsToAddWidthTo = new List<DataGridColumn>();
            foreach (var col in this.Columns)
            {
                // Allow max width setting to inifnity
                col.MaxWidth = double.PositiveInfinity;

                // ActualWidth here is the width measured before any change, used both for the
                // total and for the 500 threshold.
                totalColumnWidth += col.ActualWidth;
                if (col.ActualWidth >= HSResultsDataGrid.ColumnInitialMaxWidth)
                {
                    columnsToAddWidthTo.Add(col);
                }

                // Each measured width becomes a star weight, so the columns keep their proportions
                // when the control is resized.
                col.Width = new DataGridLength(col.ActualWidth, DataGridLengthUnitType.Star);

                // This fires when the user manually resizes the actualwidth
                DependencyPropertyDescriptor
                .FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn))
                        .AddValueChanged(col, ColumnWidthPropertyChanged);
            }
            

            // This means we have space for a wider width.  Add in to the appropiate
            // column width
            if(totalColumnWidth < userControlWidth)
            {
                if(0 == columnsToAddWidthTo.Count)
                {
                    columnsToAddWidthTo = new List<DataGridColumn>(this.Columns);
                }

                // The spare width is divided equally among the chosen columns and added to each
                // measured width.
                var additionalColumnWidth = (userControlWidth - totalColumnWidth) / columnsToAddWidthTo.Count;
                foreach (var col in columnsToAddWidthTo)
                {
                    var newWidth = col.ActualWidth + additionalColumnWidth;
                    col.Width = new DataGridLength(newWidth, DataGridLengthUnitType.Star);
                }
            }
            // The columns exceed the available width
            else
            {
                foreach (var col in this.Columns)
                {
                    // When the columns do not fit, fixed pixel widths make the grid scroll
                    // horizontally instead of squeezing the columns into the control.
                    col.Width = new DataGridLength(col.ActualWidth, DataGridLengthUnitType.Pixel);
                }
            }
        }
        #endregion
        
        #region HSResultsDataGrid_Unloaded
        // The static notifications, the preferences and the width descriptor would otherwise keep
        // a closed grid alive; HSResultsDataGrid_Loaded takes them back if the grid is shown again.
        void HSResultsDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            SQLProResultSetQueryDetailsHelper.OnForeignkeysLoaded -= SQLProResultSetQueryDetailsHelper_OnForeignkeysLoaded;
            SQLProResultSetQueryDetailsHelper.OnPrimaryKeysLoaded -= SQLProResultSetQueryDetailsHelper_OnPrimaryKeysLoaded;
            Jalsanix.Core.ApplicationPrefereces.Instance.OnApplicationThemeUpdated -= Instance_OnApplicationThemeUpdated;
            // Saved so the next Loaded can tell whether the theme changed while the grid was not
            // listening.
            this.unloadedTheme = Jalsanix.Core.ApplicationPrefereces.Instance.ApplicationTheme;
            foreach (var col in this.Columns)
            {
                DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn)).RemoveValueChanged(col, ColumnWidthPropertyChanged);
            }
        }
        #endregion

        #region ColumnWidthPropertyChanged
        void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region OnCanCopy/OnCopyExecute Events
        /// <summary>
        /// Copy is always allowed, and marking the event handled stops the query from routing to
        /// outer command bindings.
        /// </summary>
        void OnCanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// The clipboard copy uses the separator and qualifier from the application preferences and
        /// never includes headers.
        /// </summary>
        void OnCopyExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var separatorString = Jalsanix.Core.ApplicationPrefereces.Instance.CSVSeparator;
            var qualifierString = Jalsanix.Core.ApplicationPrefereces.Instance.CSVQualifier;

            CopySelection(false, separatorString, qualifierString, false);
        }
        #endregion

        #region CopySelection
        /// <summary>
        /// Selected cells are written with CsvHelper to a temporary file, whose text is then put on
        /// the clipboard. A new CSV record starts each time a cell's row index differs from the
        /// previous cell's, so the enumeration order of SelectedCells decides how cells group into
        /// lines.
        /// </summary>
        void CopySelection(bool withHeaders, char separator, char qualifier, bool allowBackground)
        {
            // An unset qualifier ('\0') falls back to a double quote.
            if (qualifier == default(char))
            {
                qualifier = '\"';
            }
            // An empty selection only beeps; no file is created.
            if (ActualDataGrid.SelectedCells.Count == 0)
            {
                System.Media.SystemSounds.Beep.Play();
                return;
            }

            HSLogHelper.LogInfoFormat("Want to copy {0} cells to clipbard({1} headers).",
                ActualDataGrid.SelectedCells.Count.ToString(),
                withHeaders ? "with" : "without");

            int startCol = 0;
            bool multipleStartCols = false;

            startCol = Columns.IndexOf(ActualDataGrid.SelectedCells.First().Column);

            // If there are selected cells from multiple start columns - clear the vars
            // as the copy operation doenst support it
            foreach (var cell in ActualDataGrid.SelectedCells)
            {
                var cellCol = Columns.IndexOf(cell.Column);
                if (startCol != cellCol)
                {
                    multipleStartCols = true;
                    break;
                }
            }

            // Declaring the temporary file to store clipboard contents
            var tempFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            // Declaring the typed csv configuration
            var csvConfig = new CsvConfiguration(CultureInfo.CurrentCulture)
            {
                AllowComments = false,
                HasHeaderRecord = withHeaders,
                Delimiter = separator.ToString(), // Seperate columns with COLUMN_SEPARATOR
                Quote = qualifier
            };

            try
            {
                // Using StreamWriter for appending the lines
                using (TextWriter tw = File.CreateText(tempFileName))
                {
                    using (var csvWriter = new CsvWriter(tw, csvConfig))
                    {
                        HSLogHelper.LogInfoFormat("Writing CSV to temp file: {0}.",
                            tempFileName);

                        // Rows are built lazily. csvRow and csvHeader collect the pending row,
                        // lastIndex is its row index, lastCsvHeader is the header set last
                        // written, and recordWritten tells whether any record has been written
                        // yet.
                        List<string> csvHeader = null;
                        List<string> csvRow = null;
                        int lastIndex = -1;
                        HashSet<string> lastCsvHeader = null;
                        bool recordWritten = false;

                        uint numberOfCellsProcessed = 0;

                        // Enumerate rows from top to bottom
                        foreach (var cell in ActualDataGrid.SelectedCells)
                        {
                            // The index is the item's position in Items, found with IndexOf, so
                            // every cell costs a search through the items.
                            var rowIndex = this.GetRowIndex(this.ActualDataGrid, cell);
                            var columnIndex = Columns.IndexOf(cell.Column);

                            // Time to write a record?
                            if (lastIndex != rowIndex)
                            {
                                // Is there a row to write?
                                if (null != csvRow)
                                {
                                    // With Headers? 
                                    if (withHeaders)
                                    {
                                        // A header line is written only when the set of headers
                                        // differs from the last one, ignoring order and
                                        // duplicates. Selecting A and B in three rows gives one
                                        // header and three lines. If a fourth row has only C, an
                                        // empty record, a C header and that row follow.
                                        var newHeaderRow = new HashSet<string>(csvHeader);

                                        if (null == lastCsvHeader || !lastCsvHeader.SetEquals(newHeaderRow))
                                        {
                                            if (recordWritten)
                                            {
                                                // An empty record separates a new header block from
                                                // the rows already written.
                                                csvWriter.NextRecord();
                                            }

                                            foreach (var s in csvHeader)
                                                csvWriter.WriteField(s);

                                            csvWriter.NextRecord();

                                            lastCsvHeader = newHeaderRow;
                                        }
                                    }

                                    foreach (var s in csvRow)
                                        csvWriter.WriteField(s);

                                    // Ends the record just written and notes that one exists, so a
                                    // later header block is preceded by an empty record.
                                    csvWriter.NextRecord();
                                    recordWritten = true;
                                }

                                // A fresh header and value list start for the row that this cell
                                // begins.
                                csvHeader = new List<string>();
                                csvRow = new List<string>();
                                lastIndex = rowIndex;
                            }

                            var rowDataItem = (cell.Item as HSDatabaseResultSetRow);

                            // Values are indexed by the column's position in Columns, so column
                            // order must match the order of row values.
                            object cellValue = rowDataItem.Values[columnIndex];

                            if (cellValue == null)
                            {
                                // Write null instead of blank for
                                csvRow.Add("NULL");
                            }
                            else
                            {
                                // and finally add the formatted/unformatted cell value
                                csvRow.Add(cellValue.ToString());
                            }

                            // add the column header for the current cell = appropriate if dubplicate
                            // columns are defined
                            csvHeader.Add(cell.Column.Header.ToString());
                            numberOfCellsProcessed++;
                        }

                        // The loop writes a row only when the next row begins, so the last pending
                        // row is written here with the same header rules.
                        if (null != csvRow && 0 != csvRow.Count)
                        {
                            if (withHeaders)
                            {
                                var newHeaderRow = new HashSet<string>(csvHeader);

                                if (null == lastCsvHeader || !lastCsvHeader.SetEquals(newHeaderRow))
                                {
                                    if (recordWritten)
                                    {
                                        csvWriter.NextRecord();
                                    }

                                    foreach (var s in csvHeader)
                                        csvWriter.WriteField(s);

                                    csvWriter.NextRecord();
                                }
                            }

                            foreach (var s in csvRow)
                                csvWriter.WriteField(s);

                            csvWriter.NextRecord();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A write failure is only logged; the clipboard step below still runs and reads
                // whatever the temporary file holds.
                HSLogHelper.LogError("Failed while writing contents to csv steam.",
                    ex);
            }

            // Copy the file contents to clipboard after trimming whitespaces at end
            try
            {
                // Trailing carriage returns and newlines from the final record are cut off, so the
                // pasted text does not end with a blank line.
                Clipboard.SetText(File.ReadAllText(tempFileName).TrimEnd(new char[] { '\r', '\n' }));
                // Deleting the temporary file after all operations
                try
                {
                    File.Delete(tempFileName);
                }
                catch (Exception ex)
                {
                    HSLogHelper.LogWarning("Failed to delete temporary file.",
                        ex);
                }
            }
            catch (Exception ex)
            {
                HSLogHelper.LogError("Failed to copy csv to clipboard.",
                    ex);
            }
        }
        #endregion

        #region GetRowIndex
        /// <summary>
        /// Returns the item's position in the grid's Items, or -1 when it is not there.
        /// </summary>
        public int GetRowIndex(DataGrid dataGrid, DataGridCellInfo dataGridCellInfo)
        {
            return dataGrid.Items.IndexOf(dataGridCellInfo.Item);
        }
        #endregion

        #region FindScrollViewer
        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found,
        /// starting with the element itself, or null if there is none.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject element)
        {
            if (element is ScrollViewer)
                return element as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var scrollViewer = FindScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (scrollViewer != null)
                    return scrollViewer;
            }

            return null;
        }
        #endregion

        #region MouseHorizontalWheel_Scroll
        void MouseHorizontalWheel_Scroll(object sender, EventArgs e)
        {
            if (!(e is MouseHorizontalWheel.MouseHorizontalWheelEventArgs))
                return;

            MouseHorizontalWheel.MouseHorizontalWheelEventArgs wheelEventArgs = e as MouseHorizontalWheel.MouseHorizontalWheelEventArgs;
            ScrollViewer scrollViewer = FindScrollViewer(this);

            double scrollViewerOffset = scrollViewer.HorizontalOffset;

            // The delta is subtracted from the offset; for example, an offset of 200 and a delta
            // of 120 scroll to 80.
            scrollViewerOffset -= wheelEventArgs.HorizontalDelta;
            scrollViewer.ScrollToHorizontalOffset(scrollViewerOffset);
        }
        #endregion

        #region ExportCSVMenuItem_Click
        /// <summary>
        /// Exports every item in ItemsSource, not just the selection, to the file chosen in a save
        /// dialog. The dialog also supplies the separator, the qualifier and whether to write
        /// column names.
        /// </summary>
        void ExportCSVMenuItem_Click(object sender, EventArgs e)
        {
            var owner = Window.GetWindow(this);

            Jalsanix.Core.UI.SaveFileDialogWithEncoding saveFileDialog = 
                new Jalsanix.Core.UI.SaveFileDialogWithEncoding();

            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.FileName = string.Format("SQLProExport.csv");
            saveFileDialog.Filter = "CSV documents (.csv)|*.csv";

            if (saveFileDialog.ShowDialog(new WindowInteropHelper(owner).Handle) == System.Windows.Forms.DialogResult.OK)
            {
                // A separator value not matched below leaves an empty separator string.
                var separatorString = "";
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

                // The qualifier defaults to a double quote for any value not matched below.
                char quote = '\"';
                switch (saveFileDialog.Qualifier)
                {
                    case FieldQualifier.DoubleQuote:
                        quote = '\"';
                        break;
                    case FieldQualifier.SingleQuote:
                        quote = '\'';
                        break;
                }

                // exportException is set inside the progress lambda and checked after Execute
                // returns, so the error is shown only after the export work.
                Exception exportException = null;
                // The export runs off the UI thread, where the grid's properties cannot be read
                var itemsSource = this.ActualDataGrid.ItemsSource;
                Parago.Windows.ProgressDialog.Execute(owner, "Exporting. Please wait.", () =>
                {
                    try
                    {
                        List<object[]> asDbRecordSet =
                            new List<object[]>();

                        // Every item is cast to HSDatabaseResultSetRow, and its values are copied
                        // into a plain object array for the exporter.
                        foreach (HSDatabaseResultSetRow row in itemsSource)
                        {
                            object[] dbRow = row.Values.ToArray();
                            asDbRecordSet.Add(dbRow);
                        }

                        // Column names are passed only when the dialog asked for them; null leaves
                        // the header out.
                        new CSVExporter().ExportToFile(saveFileDialog.FileName, separatorString, quote, asDbRecordSet, saveFileDialog.IncludeColumnNames ? this.ColumnNames : null);

                        // After a successful export, the file's folder is opened with the file
                        // selected.
                        Launcher.LaunchExplorereAndSelectFiles(Path.GetDirectoryName(saveFileDialog.FileName), new string[] { saveFileDialog.FileName });
                    }
                    catch (Exception ex)
                    {
                        HSLogHelper.LogError("Failed to load database.", ex);
                        exportException = ex;
                    }
                });

                // The message box is shown on the calling thread, owned by the grid's window.
                if (exportException != null)
                {
                    MessageBox.Show(owner, exportException.Message, string.Format("Failed to export"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        #endregion

        /// <summary>
        /// Header height plus fixed row height times item count; for example, 20 rows give 30 + 20
        /// × 30 = 630.
        /// </summary>
        public double CalculatedMaxHeight
        {
            get
            {
                return
                    0
                    + this.ColumnHeaderHeight
                    + this.ActualDataGrid.RowHeight * (this.Items.Count);
            }
        }

        #region IsCellModified
        /// <summary>
        /// False until an update helper exists. Otherwise the cell's row is mapped to its result
        /// set index and the column to its position in Columns, then the helper is asked.
        /// </summary>
        public bool IsCellModified(DataGridCell cell)
        {
            if (null == updateHelper)
            {
                return false;
            }

            DataGridRow containingRow = DataGridRow.GetRowContainingElement(cell);
            var rowIndex = ((HSDatabaseResultSetRow)containingRow.Item).ResultSetRowIndex;

            return updateHelper.IsCellModified((uint)Columns.IndexOf(cell.Column), rowIndex);
        }
        #endregion

        #region GetCellValue
        // Fetch the value at the passed in cell.
        // column.  Often time the column can have many textboxes/etc - which
        // we have no easy to determine what the cell is for an object.
        public static object GetCellValue(DataGridCell cell)
        {
            // The cell must belong to an HSResultsDataGridTextColumn. Its ColumnIndex, not its
            // position in Columns, selects the value from the row bound as the cell's DataContext.
            var column = (HSResultsDataGridTextColumn)cell.Column;

            return ((HSDatabaseResultSetRow)cell.DataContext).Values[column.ColumnIndex];
        }
        #endregion

        #region SetTooltipForCell
        /// <summary>
        /// The tooltip is built only when empty, so it is created on the first hover and reused
        /// until CellEditEnding clears it after a change.
        /// </summary>
        private void SetTooltipForCell(DataGridCell cell)
        {
            if (null == cell.ToolTip)
            {
                var valueAtCell = GetCellValue(cell);

                if (null != valueAtCell)
                {
                    cell.ToolTip = valueAtCell.ToString();
                }
                else
                {
                    cell.ToolTip = "NULL";
                }
            }
        }
        #endregion

        #region UpdateGridButtons
        // Based on IsMouseActive or isEditing update the button
        private void UpdateGridButtons(Grid grid, bool isMouseActive, bool isEditing, bool hasForeignKeys)
        {
            // Buttons take 20 pixels while the mouse is over the cell and 0 otherwise; an editing
            // cell always gets 0.
            double buttonColumnWidth = isMouseActive ? 20 : 0;

            if (isEditing)
            {
                buttonColumnWidth = 0;
            }

            // The last two column definitions of the template grid hold the buttons, so the
            // template needs at least two columns. With the mouse over, not editing and no foreign
            // key, the second-last column is 20 wide and the last is 0.
            ColumnDefinition contentColumn = grid.ColumnDefinitions[grid.ColumnDefinitions.Count - 2];
            ColumnDefinition foreignKeyColumn = grid.ColumnDefinitions[grid.ColumnDefinitions.Count - 1];

            contentColumn.Width = new GridLength(buttonColumnWidth);
            if (hasForeignKeys)
            {
                foreignKeyColumn.Width = new GridLength(buttonColumnWidth);
            }
            else
            {
                foreignKeyColumn.Width = new GridLength(0);
            }
        }
        #endregion

        #region DataGridCell_MouseEnter
        /// <summary>
        /// Shows the buttons inside the datagrid cell template
        /// while the mouse is over the cell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridCell_MouseEnter(object sender, MouseEventArgs e)
        {
            // The tooltip is filled on the first hover, before the buttons are shown.
            var cell = sender as DataGridCell;
            SetTooltipForCell(cell);

            var column = (HSResultsDataGridTextColumn)cell.Column;
            var width = column.ActualWidth;

            var grid = VisualTreeHelpers.FindChild<Grid>(cell, "ContentGrid");
            if (grid == null)
                return;

            // The foreign-key button column is widened only when this column has a foreign key.
            UpdateGridButtons(grid, true, cell.IsEditing, column.ForeignKey != null);

            // I dont know why, but mouse entering, it looses its width.. 
            cell.Column.Width = new DataGridLength(width);

        }
        #endregion

        #region DataGridCell_MouseLeave
        private void DataGridCell_MouseLeave(object sender, MouseEventArgs e)
        {
            var cell = sender as DataGridCell;

            var column = (HSResultsDataGridTextColumn)cell.Column;
            var width = column.ActualWidth;

            var grid = VisualTreeHelpers.FindChild<Grid>(cell, "ContentGrid");
            if (grid == null)
                return;

            // Both button columns collapse to 0 when the pointer leaves.
            UpdateGridButtons(grid, false, cell.IsEditing, column.ForeignKey != null);

            // I dont know why, but mouse entering, it looses its width.. 
            cell.Column.Width = new DataGridLength(width);
        }
        #endregion

        #region ExpandCellContentButton_Click
        /// <summary>
        /// Opens a 400 × 350 popup that shows the whole text of the cell holding the clicked
        /// button. A null value opens nothing.
        /// </summary>
        private void ExpandCellContentButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            var cellValue = GetCellValue(VisualTreeHelpers.FindAncestor<DataGridCell>(button));
            if (null == cellValue)
                return;

            Point offset = button.PointToScreen(new Point(0, 0));
            Point bottomOffset = button.PointToScreen(new Point(button.ActualWidth, button.ActualHeight));

            if (bottomOffset.X - offset.X >= System.Math.Floor(button.ActualWidth * 2))
            {
                offset.X = offset.X / 2;
                offset.Y = offset.Y / 2;
            }

            var popup = new Popup();
            var textContentsControl = new HSResultsGridEditStringUserControl()
            {
                Width = 400,
                Height = 350,
                TextContents = cellValue.ToString()
            };
            popup.Child = textContentsControl;
            // With StaysOpen false, the popup closes when the user clicks outside it.
            popup.StaysOpen = false;
            popup.PlacementTarget = button;
            // In AbsolutePoint placement the offsets below are taken as screen coordinates.
            popup.Placement = PlacementMode.AbsolutePoint;
            popup.HorizontalOffset = offset.X- (textContentsControl.Height/2) - (button.ActualWidth/2); // Default to the left of button + half of width of button..
            popup.VerticalOffset = offset.Y - textContentsControl.Height;
            popup.IsOpen = true;
        }
        #endregion

        #region DataGridCell_Selected
        /// <summary>
        /// Selection changes update the cell so that a selection-dependent foreground can be shown.
        /// </summary>
        private void DataGridCell_Selected(object sender, RoutedEventArgs e)
        {
            if (!(sender is DataGridCell))
                return;

            DataGridCell cell = sender as DataGridCell;

            UpdateCellDisplay(cell);
        }

        /// <summary>
        /// Finds the first TextBlock in the cell and forces its Foreground binding to read its
        /// source again; a cell without a TextBlock or binding is left alone.
        /// </summary>
        private void UpdateCellDisplay(DataGridCell cell)
        {
            if (null == cell)
            {
                return;
            }

            var textBlock = VisualTreeHelpers.FindChild<TextBlock>(cell);
            if(null != textBlock)
            {
                var foregroundBindingExpression = textBlock.GetBindingExpression(TextBlock.ForegroundProperty);
                if(null != foregroundBindingExpression)
                {
                    foregroundBindingExpression.UpdateTarget();
                }
            }

            var dataGridTextCell = VisualTreeHelpers.FindChild<TextBox>(cell);
            if (null != dataGridTextCell)
            {
                System.Console.Write("Abcdef");
            }
        }
        #endregion

        #region DataGridCell_Unselected
        private void DataGridCell_Unselected(object sender, RoutedEventArgs e)
        {
            if (!(sender is DataGridCell))
                return;

            DataGridCell cell = sender as DataGridCell;
            UpdateCellDisplay(cell);
        }
        #endregion

        #region ForeignKeyCellContentButton_Click
        /// <summary>
        /// Opens a new query tab that selects the target-table rows this cell's foreign key points
        /// to, using values from the clicked row.
        /// </summary>
        private void ForeignKeyCellContentButton_Click(object sender, RoutedEventArgs e)
        {
            var cell = VisualTreeHelpers.FindAncestor<DataGridCell>(sender as Button);
            var row = cell.DataContext as HSDatabaseResultSetRow;

            var column = (HSResultsDataGridTextColumn)cell.Column;
            if (null == column.ForeignKey)
                return;

            List<string> whereStatements = new List<string>();
            foreach (var foreignKeyColumnEntry in column.ForeignKey.ColumnMapping)
            {
                // Local columns are looked up ignoring case, unlike the exact match used when keys
                // were assigned; a mapping whose local column is not in the grid adds no
                // condition.
                var dataGridColumn = this.Columns.OfType<HSResultsDataGridTextColumn>().Where(
                            c => c.ColumnName.Equals(foreignKeyColumnEntry.LocalColumn, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (null == dataGridColumn)
                    continue;

                var value = row.Values[dataGridColumn.ColumnIndex];
                string columnStatement = foreignKeyColumnEntry.TargetColumn;

                // A null value becomes "col IS NULL", because comparing with = would not match
                // nulls.
                if (null == value)
                {
                    var nullColumnStatement = string.Format("{0} IS NULL", columnStatement);
                    whereStatements.Add(nullColumnStatement);
                }
                else
                {
                    // The value is turned into a string and single quotes are doubled, so it's
                    // becomes 'it''s' inside the quoted literal.
                    var valueString = value.ToString().Replace("'", "''");

                    var entryWhereStatement = string.Format("{0} = '{1}'", columnStatement, valueString);
                    whereStatements.Add(entryWhereStatement);
                }
            }

            // Conditions are joined with AND. For a mapping from customer_id to id with value 42,
            // this gives "id = '42'".
            var where = string.Join(" AND ", whereStatements);
            // The target table path is joined with dots, for example sales and customers become
            // sales.customers, and the same text is used as the table name in the query.
            var schemaOrDatabase = string.Join(".", column.ForeignKey.TargetTablePath);
            var fullTableName = string.Join(".", column.ForeignKey.TargetTablePath);

            SQLProQueryTabHelper.RequestNewQueryTab(
                         new SQLProStaticQueryLoader(string.Format(
                             "SELECT * FROM {0} WHERE {1}",
                             fullTableName, where)),
                         this.DBC, true, schemaOrDatabase);
        }
        #endregion

        #region UpdateDisplayModified
        /// <summary>
        /// Shows or hides the "CellModifiedImage" marker inside the cell template according to the
        /// update helper; a template without that grid or image is left alone.
        /// </summary>
        private void UpdateDisplayModified(DataGridCell cell)
        {
            var grid = VisualTreeHelpers.FindChild<Grid>(cell, "ContentGrid");
            if (grid == null)
                return;

            var isModified = this.IsCellModified(cell);

            var  indicatorImage = VisualTreeHelpers.FindChild<Image>(grid, "CellModifiedImage");
            if (null == indicatorImage)
                return;

            indicatorImage.Visibility = isModified ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region DataGridCell_Loaded
        /// <summary>
        /// Cells can be created again as rows are refreshed or scrolled, so the modified marker is
        /// worked out again each time a cell loads.
        /// </summary>
        private void DataGridCell_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is DataGridCell))
                return;

            DataGridCell cell = sender as DataGridCell;

            // Determine whether the column cell has a red arrow
            // to indicate it was modified.  This happens when the
            // DataGridCell is loaded on paging between rsults, ctrl+T
            UpdateDisplayModified(cell);
        }
        #endregion

        #region DiscardChangesButton_Click
        /// <summary>
        /// Every recorded entry is reverted both in the displayed row, as the original value's
        /// string form, and in the result set, as the original object. Then the helper is cleared
        /// and the rows refreshed. The changes bar is hidden even when there is no helper.
        /// </summary>
        private void DiscardChangesButton_Click(object sender, RoutedEventArgs e)
        {
            if (null != this.updateHelper)
            {
                var itemsSource = this.ItemsSource as IList<HSDatabaseResultSetRow>;

                // Rever the values
                foreach (var entry in this.updateHelper.Entries)
                {
                    var converted = entry.OrigionalValue?.ToString();

                    // Now revert and then set it in the display...
                    itemsSource[(int)entry.Row].Values[(int)entry.Column] = converted;
                    // entry.Row is the result set row index recorded in CellEditEnding, and it
                    // also indexes ItemsSource, so items must sit in result set order.
                    this.ResultSet.SetCellValue((int)entry.Row, (int)entry.Column, entry.OrigionalValue);
                }
                // Then clear our history..
                this.updateHelper.Clear();

                RefreshWithSelection();
            }

            this.WrappingGrid.RowDefinitions[1].Height = new GridLength(0);
        }
        #endregion

        #region PreviewAndApplyButton_Click
        /// <summary>
        /// Builds a query from the pending changes and shows it in a modal preview window.
        /// Successful execution there runs the same clean-up as the direct apply.
        /// </summary>
        private void PreviewAndApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SQLPro.Core.QueryLoader.HSQueryLoader queryLoader = updateHelper.CreateQueryLoader();

            var owner = Window.GetWindow(this);

            var previewWindow = new HSPreviewQueryWindow(new SQLProPreviewQueryModel()
            {
                QueryLoader = queryLoader,
                Title = "Update records",
                InformationText = "The following changes will be applied.",
                AcceptTitle = "Apply",
                ProgressTitle = "Performing updates",
                DBC = DBC,
                OnQueryExecutedSuccessfully = (() =>
                {
                    HandleRecordsUpdatedSuccessfully("PreviewAndApply");
                })
            });
            previewWindow.Owner = owner;

            previewWindow.ShowDialog();
        }
        #endregion

        #region HandleRecordsUpdatedSuccessfully
        /// <summary>
        /// Clears the recorded changes, rewrites the label, hides the changes bar and refreshes the
        /// rows; applyType only tags the logged event.
        /// </summary>
        private void HandleRecordsUpdatedSuccessfully(string applyType)
        {
            HSLogHelper.LogEvent("ApplyChanges", new Dictionary<string, string> { { "ApplyType", applyType } });

            updateHelper.Clear();
            UpdateChangesLabel();

            this.WrappingGrid.RowDefinitions[1].Height = new GridLength(0);

            RefreshWithSelection();
        }
        #endregion

        #region ActualDataGrid_PreviewKeyDown
        /// <summary>
        /// Enter on a cell that is not editing starts editing it. Enter while editing moves one
        /// cell right, wrapping to the first column of the next row. With 3 columns, editing row 4,
        /// column 2 moves to row 5, column 0, and on the last row nothing moves.
        /// </summary>
        private void ActualDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Return)
                {
                    return;
                }
                // Only the first selected cell is used as the starting point.
                var selectedCell = ActualDataGrid.SelectedCells.FirstOrDefault();

                var rowIndex = GetRowIndex(ActualDataGrid, selectedCell);
                var colIndex = Columns.IndexOf(selectedCell.Column);

                DataGridCell cell = Jalsanix.Core.Extensions.DataGridExtensions.GetCell(ActualDataGrid, rowIndex, colIndex);

                if (null == cell)
                {
                    return;
                }

                // Selected cell and row.. but the cell is not in editing mode
                if (!cell.IsEditing)
                {
                    // Handling the key stops the grid's own Enter processing, so only this edit
                    // begins.
                    e.Handled = true;
                    cell.IsSelected = true;
                    cell.Focus();
                    ActualDataGrid.BeginEdit();
                    return;
                }

                // If it is already in edit mode = move to next row
                // Or the next cell if at the end of the row
                colIndex++;
                if (colIndex >= Columns.Count)
                {
                    colIndex = 0;
                    rowIndex++;
                }

                // The row count comes from ItemsSource, which must implement
                // IList<HSDatabaseResultSetRow>.
                var itemsSource = ItemsSource as IList<HSDatabaseResultSetRow>;

                // We are at the bottom... exit
                if (rowIndex >= itemsSource.Count)
                {
                    return;
                }

                // The key is marked handled only once a next cell exists, so Enter on the last
                // cell of the last row is left to the grid's own handling.
                e.Handled = true;
                cell.IsSelected = false;

                cell = Jalsanix.Core.Extensions.DataGridExtensions.GetCell(ActualDataGrid, rowIndex, colIndex);
                if (null != cell)
                {
                    cell.IsSelected = true;
                    cell.Focus();
                    ActualDataGrid.BeginEdit();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ApplyButton_Click
        /// <summary>
        /// Runs the update query built from the pending changes without a preview. Inside the
        /// progress dialog the query loader's callback executes it through the connection pool. An
        /// AutoResetEvent keeps the dialog's work from returning until the success callback, the
        /// failure callback or an exception signals it.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SQLPro.Core.QueryLoader.HSQueryLoader queryLoader = updateHelper.CreateQueryLoader();
            Exception exception = null;
            var owner = Window.GetWindow(this);
            Parago.Windows.ProgressDialog.Execute(owner, "Running query. Please wait.", () =>
            {
                // The wait handle is set on every path the code catches: after execution, on load
                // failure, and on an exception from starting the load.
                AutoResetEvent waitHandle = new AutoResetEvent(false);
                try
                {
                    queryLoader.BeginLoadingQuery(this.DBC, (string loadedQuery) =>
                    {
                        SQLProDatabaseConnectionPool.ExecuteQueryBlock block = new SQLProDatabaseConnectionPool.ExecuteQueryBlock((SQLProDatabaseClient client, ref string errorMessage) =>
                        {
                            //try to execute
                            Jalsanix.Core.HSLogHelper.LogInfo("Apply is going to run query: " + loadedQuery);
                            client.ExecuteNonQuery(loadedQuery, ref errorMessage);
                        });

                        string queryErrorMessage = string.Empty;
                        // The pool reports errors through the ref message, and a non-empty message
                        // is turned into the shared exception.
                        SQLProDatabaseConnectionPool.ExecuteQuery(block, this.DBC, ref queryErrorMessage, true, false);

                        if (!string.IsNullOrEmpty(queryErrorMessage))
                        {
                            exception = new Exception(queryErrorMessage);
                        }

                        waitHandle.Set();
                    }, (string failureMessage) =>
                    {
                        exception = new Exception(failureMessage);
                        waitHandle.Set();
                    });
                }
                catch (Exception ex)
                {
                    exception = ex;
                    HSLogHelper.LogError(String.Format("Failed to execute query."), ex);
                    HSLogHelper.LogEvent("ApplyChanges-Failed", new Dictionary<string, string> { { "ApplyType", "ApplyWithoutPreview" }, { "Error", ex.Message ?? "unknown" } });
                    waitHandle.Set();
                }
                // Blocks the dialog's work until one of the paths above sets the handle, so the
                // exception is final when Execute returns.
                waitHandle.WaitOne();
            });

            // Success clears the changes and hides the bar; otherwise the error message is shown
            // and the pending changes are kept.
            if (exception == null)
            {
                HandleRecordsUpdatedSuccessfully("ApplyWithoutPreview");
            }
            else
            {
                MessageBox.Show(owner, exception.Message, string.Format("Failed to run query"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

    }
}
