/*
 * Code-behind for a table tree: a list box of tables, each expanding into a list view of its
 * columns. It keeps at most one selection across the table list and every column list, records it
 * in SelectedItem, and re-raises each change as its own bubbling SelectionChanged event. A guard
 * flag keeps the clearing of other selections from re-entering the handlers. Context-menu clicks
 * become bubbling routed events for the host to act on. StoreState and RestoreState carry the
 * selection across a rebuild of the tree's items, using a caller-supplied matching function.
 */
namespace Jalsanix.Core.UI.Controls
{
    using System.Collections;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;

    /// <summary>
    /// Interaction logic for TableExpander.xaml
    /// </summary>
    public partial class TableExpander : UserControl
    {
        #region "Events"
        /// <summary>
        /// All of these events bubble, so any ancestor can handle them without a reference to this
        /// control.
        /// </summary>
        public static readonly RoutedEvent AlterTableEvent = EventManager.RegisterRoutedEvent("AlterTable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));
        public static readonly RoutedEvent ReloadDatabaseEvent = EventManager.RegisterRoutedEvent("ReloadDatabase", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));
        public static readonly RoutedEvent RenameTableEvent = EventManager.RegisterRoutedEvent("RenameTable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));
        public static readonly RoutedEvent DropTableEvent = EventManager.RegisterRoutedEvent("DropTable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));
        public static readonly RoutedEvent TruncateTableEvent = EventManager.RegisterRoutedEvent("TruncateTable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));
        public static readonly RoutedEvent VacuumEvent = EventManager.RegisterRoutedEvent("Vacuum", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));
        public static readonly RoutedEvent ExportCSVEvent = EventManager.RegisterRoutedEvent("ExportCSVEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TableExpander));

        public event RoutedEventHandler AlterTable
        {
            add { AddHandler(AlterTableEvent, value); }
            remove { RemoveHandler(AlterTableEvent, value); }
        }

        public event RoutedEventHandler ReloadDatabase
        {
            add { AddHandler(ReloadDatabaseEvent, value); }
            remove { RemoveHandler(ReloadDatabaseEvent, value); }
        }

        public event RoutedEventHandler RenameTable
        {
            add { AddHandler(RenameTableEvent, value); }
            remove { RemoveHandler(RenameTableEvent, value); }
        }

        public event RoutedEventHandler DropTable
        {
            add { AddHandler(DropTableEvent, value); }
            remove { RemoveHandler(DropTableEvent, value); }
        }

        public event RoutedEventHandler TruncateTable
        {
            add { AddHandler(TruncateTableEvent, value); }
            remove { RemoveHandler(TruncateTableEvent, value); }
        }

        public event RoutedEventHandler Vacuum
        {
            add { AddHandler(VacuumEvent, value); }
            remove { RemoveHandler(VacuumEvent, value); }
        }

        public event RoutedEventHandler ExportCSV
        {
            add { AddHandler(ExportCSVEvent, value); }
            remove { RemoveHandler(ExportCSVEvent, value); }
        }

        /// <summary>
        /// This event is used to allow a SelectionChanged event at both the root ListBox
        /// and the child ListViews
        /// e.OriginalSource can be used to see which Selection ultimately fired the event
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }
        #endregion

        //
        // Unselect the colum selection when collapsed (e.x by an other table)
        //

        bool ignoreSelectionChanged = false;
        /// <summary>
        /// The last item picked in either the table list or a column list, read through
        /// SelectedItem.
        /// </summary>
        object selectedItem = null;
        /// <summary>
        /// The column list that currently holds a selection, so that it can be cleared when a
        /// selection is made elsewhere.
        /// </summary>
        ListView selectedColumnListView = null;

        public object SelectedItem { get { return this.selectedItem; } }

        public TableExpander()
        {
            InitializeComponent();
        }

        private void expMain_Collapsed(object sender, RoutedEventArgs e)
        {
            // The Expander's content must be a ListView, or this cast throws.
            ListView lvColumns = (ListView)((Expander)sender).Content;
            // Remove Column Selection
            lvColumns.SelectedItem = null;
        }

        /// <summary>
        /// Clears any column selection, then records the chosen table and raises SelectionChanged
        /// with the list box as its source.
        /// </summary>
        private void ListBoxTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ignoreSelectionChanged)
                return;

            // Selection events from inner lists bubble up through the list box, so only events it
            // raised itself are handled here.
            if (e.OriginalSource != this.ListBoxTable)
                return;

            // Setting SelectedItem to null below raises selection events of its own. The flag
            // makes both handlers ignore them until it is reset.
            this.ignoreSelectionChanged = true;

            // Deselect other selections!
            if (selectedColumnListView != null)
            {
                selectedColumnListView.SelectedItem = null;
                selectedColumnListView = null;
            }

            this.selectedItem = ListBoxTable.SelectedItem;
            var newEventArgs = new RoutedEventArgs(TableExpander.SelectionChangedEvent, sender);
            this.RaiseEvent(newEventArgs);

            this.ignoreSelectionChanged = false;
        }

        /// <summary>
        /// Makes the chosen column the only selection. It clears any other column list and the
        /// table list, then raises SelectionChanged with the column list as its source.
        /// </summary>
        private void ListColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ignoreSelectionChanged)
                return;

            ListView lvColumns = sender as ListView;
            if (lvColumns == null)
                return;

            // Selection changes of the table list itself are handled by the table handler, not
            // here.
            if (e.OriginalSource == this.ListBoxTable)
                return;

            this.ignoreSelectionChanged = true;

            // Deselect other selections!
            if (selectedColumnListView != null &&
                lvColumns != selectedColumnListView)
            {
                selectedColumnListView.SelectedItem = null;
            }

            // Clearing the table selection here is why SelectedItem afterwards holds a column and
            // not a table.
            if (this.ListBoxTable.SelectedItem != null)
            {
                this.ListBoxTable.SelectedItem = null;
            }

            // Remembering this list lets the next selection elsewhere clear it.
            selectedColumnListView = lvColumns;

            this.selectedItem = lvColumns.SelectedItem;
            var newEventArgs = new RoutedEventArgs(TableExpander.SelectionChangedEvent, sender);
            this.RaiseEvent(newEventArgs);

            this.ignoreSelectionChanged = false;
        }

        /// <summary>
        /// Unlike the other menu events, this one uses the menu item as its source, not the
        /// control, so handlers reading e.Source get different objects.
        /// </summary>
        private void AlterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(TableExpander.AlterTableEvent, sender);
            this.RaiseEvent(newEventArgs);
        }

        #region StoreState + RestoreState

        /// <summary>
        /// We always create a new TreeEntry so references are gone.
        /// We use a "signature" to identify a state (so we know which on to reselect)
        /// This must be uniqe! To be able to identify the tree entry
        /// </summary>
        public class TreeState
        {
            /// <summary>
            /// Signature of this state
            /// </summary>
            public object SelectedTreeEntry { get; set; }

            /// <summary>
            /// The names of all tables that you have expanded
            /// </summary>
            public System.Collections.Generic.IEnumerable<string> ExpandedTables { get; set; }
        }

        /// <summary>
        /// Given the current items and the saved entry, returns the item to reselect, or null to
        /// leave the current selection as it is.
        /// </summary>
        public delegate object RestoreFunction(IEnumerable<object> allObject, object selectedObject);

        /// <summary>
        /// Stores the state of this treeview
        /// </summary>
        /// <returns></returns>
        public TreeState StoreState()
        {
            // Only the selection is saved, so ExpandedTables stays null.
            return new TreeState()
            {
                SelectedTreeEntry = SelectedItem
            };
        }

        /// <summary>
        /// Restores the state of the treeview (using `TreeState` you got by calling `StoreState`)
        /// </summary>
        /// <param name="treeState"></param>
        public void RestoreState(TreeState treeState, RestoreFunction restoreFunction)
        {
            // A null treeState throws here. A saved null selection clears the table list.
            if (treeState.SelectedTreeEntry == null)
            {
                // Incase something else is selected, unselect
                this.ListBoxTable.SelectedItem = null;
            }
            else
            {
                // We have a selection
                // Get all the tables in our list
                var allTables = ListBoxTable.Items.Cast<object>().ToList();

                // Without a restore function, or when it returns null, the current selection is
                // left unchanged.
                if (null != restoreFunction)
                {
                    var reselected = restoreFunction.Invoke(allTables, treeState.SelectedTreeEntry);
                    if (null != reselected)
                        this.ListBoxTable.SelectedItem = reselected;
                }
            }

            // Notify we have changed selection due to this
            var newEventArgs = new RoutedEventArgs(TableExpander.SelectionChangedEvent, this);
            // Raised in every case, with this control as its source, so listeners re-read
            // SelectedItem after a restore.
            this.RaiseEvent(newEventArgs);
        }
        #endregion

        /// <summary>
        /// These menu handlers raise their event with this control as its source, which leaves the
        /// host to find the affected table, for example through SelectedItem.
        /// </summary>
        private void ReloadDatabaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(TableExpander.ReloadDatabaseEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        private void RenameTableMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(TableExpander.RenameTableEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        private void DropMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(TableExpander.DropTableEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        private void TruncateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(TableExpander.TruncateTableEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        private void VacuumMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(TableExpander.VacuumEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        private void ExportCSVMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(TableExpander.ExportCSVEvent, this);
            this.RaiseEvent(newEventArgs);
        }
    }
}
