/*
 * A WPF user control that wraps an inner tree of database entries bound to TreeItems and tracks
 * which entries are selected and expanded. Saving walks every entry depth-first and records
 * identifiers in a TreeState, and restoring walks the tree again, setting each entry's flags by
 * membership in those lists. The selected-node operations read the inner tree's SelectedItem, then
 * reload it or remove it from the root collection or from the parent found by a recursive search.
 * Right-click selects the item under the mouse and attaches its entry's context menu. Double-click
 * is forwarded to entries that handle it, and a one-second timer blocks repeats.
 */
using Jalsanix.Core.Commands;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;

namespace Jalsanix.Core.UI
{
	public partial class DatabaseTreeView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing field for TreeItems; the XAML binds the inner tree to TreeItems through
		/// ElementName=_this.
		/// </summary>
		private ObservableCollection<SQLProDatabaseTreeBaseEntry> treeItems;

		/// <summary>
		/// Set to false by a handled double-click and set back to true by the timer's tick.
		/// </summary>
		bool canDoubleClick = true;

		public static readonly DependencyProperty ContextMenuCommandTargetProperty =
			DependencyProperty.Register("ContextMenuCommandTarget", typeof(IInputElement), typeof(DatabaseTreeView));

		public static readonly DependencyProperty BlankSpaceContextMenuProperty =
			DependencyProperty.Register("BlankSpaceContextMenu", typeof(ContextMenu), typeof(DatabaseTreeView),
				new PropertyMetadata(null, (d, e) => ((DatabaseTreeView)d).databaseTreeView.ContextMenu = (ContextMenu)e.NewValue));

		/// <summary>
		/// Identifiers are added in depth-first order, so an entry that is both selected and
		/// expanded appears in both lists.
		/// </summary>
		public TreeState SaveTreeState()
		{
			TreeState treeState = new TreeState();

			foreach (SQLProDatabaseTreeBaseEntry treeEntry in this.TreeItems)
			{
				this.SaveTreeState(treeState, treeEntry);
			}

			return treeState;
		}

		private void SaveTreeState(TreeState treeState, SQLProDatabaseTreeBaseEntry treeEntry)
		{
			if (treeEntry.IsSelected)
			{
				treeState.SelectedTreeItemIdentifiers.Add(treeEntry.Identifier);
			}

			if (treeEntry.IsExpanded)
			{
				treeState.ExpandedTreeItemIdentifiers.Add(treeEntry.Identifier);
			}

			foreach (SQLProDatabaseTreeBaseEntry childTreeEntry in treeEntry.Children)
			{
				this.SaveTreeState(treeState, childTreeEntry);
			}
		}

		/// <summary>
		/// An empty state leaves the tree untouched. Otherwise every entry is overwritten, so an
		/// entry in neither list ends up unselected and collapsed.
		/// </summary>
		public void RestoreState(TreeState treeState)
		{
			if (treeState.IsEmpty)
			{
				return;
			}

			foreach (SQLProDatabaseTreeBaseEntry treeEntry in this.TreeItems)
			{
				this.RestoreTreeState(treeState, treeEntry);
			}
		}

		private void RestoreTreeState(TreeState treeState, SQLProDatabaseTreeBaseEntry treeEntry)
		{
			// Matching is by Identifier, so two entries sharing an identifier always get the same
			// flags.
			treeEntry.IsSelected = treeState.SelectedTreeItemIdentifiers.Contains(treeEntry.Identifier);
			treeEntry.IsExpanded = treeState.ExpandedTreeItemIdentifiers.Contains(treeEntry.Identifier);

			foreach (SQLProDatabaseTreeBaseEntry childTreeEntry in treeEntry.Children)
			{
				this.RestoreTreeState(treeState, childTreeEntry);
			}
		}

		public class TreeState
		{
			public IList<string> SelectedTreeItemIdentifiers { get; set; }
			public IList<string> ExpandedTreeItemIdentifiers { get; set; }

			public TreeState()
			{
				SelectedTreeItemIdentifiers = new List<string>();
				ExpandedTreeItemIdentifiers = new List<string>();
			}

			/// <summary>
			/// For example, a state with one expanded identifier and no selected ones is not empty.
			/// </summary>
			public bool IsEmpty
			{
				get
				{
					if (SelectedTreeItemIdentifiers.Count == 0 && ExpandedTreeItemIdentifiers.Count == 0)
					{
						return true;
					}
					return false;
				}
			}

		}

		public ICommand ControlDownCommand
		{
			get
			{
				// Each read of the property builds a new command instance.
				return new RelayCommand<KeyBinding>(
					(keyBinding) =>
					{
						this.OnControlDown(keyBinding);
					});
			}
		}

		private void databaseTree_CtrlDown()
		{
			Console.WriteLine("Ctrl+down");
		}

		public DatabaseTreeView()
		{
			// Created before InitializeComponent so the binding set up there finds a collection
			// rather than null.
			this.treeItems = new ObservableCollection<SQLProDatabaseTreeBaseEntry>();

			InitializeComponent();


			// NewColumnCommand raised from inside this control, such as from an entry's menu, is
			// handled here.
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(TreeCommands.NewColumnCommand, NewColumnCommandExecuted));
		}

		public ObservableCollection<SQLProDatabaseTreeBaseEntry> TreeItems
		{
			get
			{
				return this.treeItems;
			}
			set
			{
				this.treeItems = value;
				this.NotifiyPropertyChanged("TreeItems");
			}
		}

		private void NotifiyPropertyChanged(string property)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		public IInputElement ContextMenuCommandTarget
		{
			get
			{
				return (IInputElement)this.GetValue(ContextMenuCommandTargetProperty);
			}
			set
			{
				this.SetValue(ContextMenuCommandTargetProperty, value);
			}
		}

		public ContextMenu BlankSpaceContextMenu
		{
			get
			{
				return (ContextMenu)this.GetValue(BlankSpaceContextMenuProperty);
			}
			set
			{
				// Also makes this the inner tree's own menu, separate from the per-entry menus
				// attached on right-click.
				this.SetValue(BlankSpaceContextMenuProperty, value);

				this.databaseTreeView.ContextMenu = value;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void ReloadSelectedTreeNode()
		{
			// Are we selected?
			SQLProDatabaseTreeBaseEntry entry = this.databaseTreeView.SelectedItem as SQLProDatabaseTreeBaseEntry;

			if (entry == null)
			{
				// No tree node selected
				return;
			}

			// Reload
			entry.BeginLoadChildEntries(true);
		}

		/// <summary>
		/// Root entries have no parent entry, so they are removed from TreeItems. Deeper entries
		/// are removed from the Children of the parent found by search. For example, a column under
		/// a table under a database is not found among the roots, so its table is returned and the
		/// column is removed there.
		/// </summary>
		public void RemoveSelectedTreeNode()
		{
			SQLProDatabaseTreeBaseEntry entry = this.databaseTreeView.SelectedItem as SQLProDatabaseTreeBaseEntry;

			if (entry == null)
			{
				// No tree node selected
				return;
			}

			// Are we at the root?
			bool foundNode = false;
			foreach (SQLProDatabaseTreeBaseEntry searchNode in this.TreeItems)
			{
				if (searchNode == entry)
				{
					// We are at the root
					foundNode = true;
					break;
				}
			}

			if (foundNode)
			{
				// We are.. remove
				this.TreeItems.Remove(entry);
				// Done
				return;
			}

			// We were not at the root we will recursive find the parent node
			SQLProDatabaseTreeBaseEntry parentNode = FindParentForTreeNodeEntry(this.databaseTreeView.Items.OfType<SQLProDatabaseTreeBaseEntry>(), entry);

			// if parentNode is null, not suppose to happen
			if (parentNode == null)
			{
				// Shouldn't hit here, but might be possible
				return;
			}

			// Remove from the node
			parentNode.Children.Remove(entry);
		}

		/// <summary>
		/// Marking the request handled stops the tree from scrolling to an item when it is focused
		/// or selected, as the right-click handler does.
		/// </summary>
		private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			e.Handled = true;
		}

		public SQLProDatabaseTreeBaseEntry SelectedItem
		{
			get
			{
				return this.databaseTreeView.SelectedItem as SQLProDatabaseTreeBaseEntry;
			}
		}

		private void NewColumnCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			(this.databaseTreeView.SelectedItem as SQLProDatabaseTreeBaseEntry)?.Children.Add(new SQLProTableTreeColumnEntry("New column", "int, not null"));
		}

		/// <summary>
		/// Checks the direct children of each entry, by reference, before descending into them.
		/// Returns the first parent found, or null if the node is not in the given tree.
		/// </summary>
		public SQLProDatabaseTreeBaseEntry FindParentForTreeNodeEntry(IEnumerable<SQLProDatabaseTreeBaseEntry> allEntries, SQLProDatabaseTreeBaseEntry nodeToSearchFor)
		{
			foreach (SQLProDatabaseTreeBaseEntry treeEntry in allEntries)
			{
				// Our first run through
				foreach (SQLProDatabaseTreeBaseEntry childTreeEntry in treeEntry.Children)
				{
					if (childTreeEntry == nodeToSearchFor)
					{
						// FOUND
						return treeEntry;
					}
				}

				SQLProDatabaseTreeBaseEntry foundParent = FindParentForTreeNodeEntry(treeEntry.Children, nodeToSearchFor);
				if (foundParent != null)
				{
					return foundParent;
				}
			}

			// Not found
			return null;
		}

		/// <summary>
		/// Climbs visual parents to the nearest TreeViewItem or TreeView.
		/// </summary>
		public ItemsControl GetSelectedTreeViewItemParent(TreeViewItem item)
		{

			DependencyObject parent = VisualTreeHelper.GetParent(item);
			while (!(parent is TreeViewItem || parent is TreeView))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}

			return parent as ItemsControl;
		}

		private void OnControlDown(KeyBinding keyBinding)
		{
			Console.Write("HELLO");
		}

		/// <summary>
		/// Swallows the wheel event and raises a fresh MouseWheel on the logical parent, so the
		/// enclosing element scrolls instead of the tree.
		/// </summary>
		private void tvMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!(sender is TreeView) || e.Handled)
				return;

			e.Handled = true;

			var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
			eventArg.RoutedEvent = UIElement.MouseWheelEvent;
			eventArg.Source = sender;
			var parent = ((Control)sender).Parent as UIElement;
			parent.RaiseEvent(eventArg);
		}

		private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The click lands on a part of the item's template, so the code walks up to find the
			// owning TreeViewItem.
			TreeViewItem item = GetDependencyObjectFromVisualTree(e.OriginalSource as DependencyObject, typeof(TreeViewItem)) as TreeViewItem;

			if (item != null)
			{
				// Select this item
				item.Focus();
				item.IsSelected = true;
				// Handling the tunnelling event stops it from reaching the item containers nested
				// below this one.
				e.Handled = true;
			}

			if (item != null && item.Header is SQLProDatabaseTreeBaseEntry)
			{
				// Find control target
				var contextmenu = (item.Header as SQLProDatabaseTreeBaseEntry).ContextMenu;

				// This is required in case a datatemplate / style does not set the 
				// context menu target
				if (contextmenu != null)
				{
					// Only direct MenuItems get the target. Separators and submenu items are left
					// as they are.
					foreach (var menuEntry in contextmenu.Items)
					{
						if (menuEntry is MenuItem)
						{
							(menuEntry as MenuItem).CommandTarget = this.ContextMenuCommandTarget;
						}
					}
				}

				(sender as TreeViewItem).ContextMenu = contextmenu;
				if (contextmenu != null)
				{
					contextmenu.Focus();
				}
			}
		}

		/// <summary>
		/// Returns the start object itself if it already matches. If the walk reaches the top
		/// without a match, it returns the last object reached, not null, so callers use 'as' to
		/// reject it. GetParent throws for objects that are not visuals; that ends the walk at the
		/// current object.
		/// </summary>
		static DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
		{
			DependencyObject parent = startObject;
			while (parent != null)
			{
				if (type.IsInstanceOfType(parent))
					break;
				else
				{
					DependencyObject nextParent = null;
					try
					{
						nextParent = VisualTreeHelper.GetParent(parent);
					}
					catch (Exception ex)
					{
						Console.Write(ex.ToString());
					}

					if (nextParent == null)
						break;
					else
						parent = nextParent;
				}
			}
			return parent;
		}

		public delegate void SelectedItemChangedDelegate(object sender, RoutedPropertyChangedEventArgs<object> e);

		/// <summary>
		/// Relays the inner tree's selection change with the inner tree as sender.
		/// </summary>
		public event SelectedItemChangedDelegate SelectedItemChanged;

		private void databaseTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (this.SelectedItemChanged != null)
			{
				SelectedItemChanged(sender, e);
			}
		}

		/// <summary>
		/// Only the most recent timer is kept.
		/// </summary>
		private System.Windows.Forms.Timer doubleClickTimer;

		/// <summary>
		/// Only headers implementing ISQLProDatabaseTreeHasDoubleClick are handled and locked;
		/// other items keep the default double-click behaviour. For example, a double-click at 0s
		/// is handled, one at 0.5s is ignored and left unhandled, and one after the tick at about
		/// 1s is handled again.
		/// </summary>
		private void TreeViewItem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			TreeViewItem item = GetDependencyObjectFromVisualTree(e.OriginalSource as DependencyObject, typeof(TreeViewItem)) as TreeViewItem;

			if (item == null)
			{
				return;
			}

			if (item.Header is ISQLProDatabaseTreeHasDoubleClick)
			{
				if (!this.canDoubleClick)
					return;

				// Reaching here means the flag is true, so any earlier timer is stopped before it
				// is replaced.
				if (this.doubleClickTimer != null)
				{
					this.doubleClickTimer.Stop();
					this.doubleClickTimer = null;
				}
				this.canDoubleClick = false;
				// Marked handled before the entry runs, so the tree's default double-click
				// handling is skipped.
				e.Handled = true;
				(item.Header as ISQLProDatabaseTreeHasDoubleClick).HandleDoubleClick(sender, e);

				this.doubleClickTimer = new System.Windows.Forms.Timer();
				this.doubleClickTimer.Interval = 1000;//<- change as necessary
				this.doubleClickTimer.Tick += delegate (object ssender, EventArgs ee)
				{
					this.canDoubleClick = true;
				};
				this.doubleClickTimer.Start();
			}
		}
	}
}
