/*
 * Makes a data grid toggle checkbox cells on a single left click and then ignore double-clicks for
 * about a second. The preview mouse-down handler edits and commits the cell and arms a timer. That
 * timer re-enables double-clicks through the shared canDoubleClick flag, which
 * OnPreviewMouseDoubleClick checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Timer = System.Windows.Forms.Timer;

namespace Jalsanix.Core.UI.Controls
{
    public class CheckboxDataGrid : DataGrid
    {
        /// <summary>
        /// False from a checkbox click until the next tick of doubleClickTimer.
        /// </summary>
        bool canDoubleClick;
        Timer doubleClickTimer;

        public CheckboxDataGrid()
        {
            canDoubleClick = true;
            AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(this.OnPreviewMouseLeftButtonDown));
        }

        /// <summary>
        /// Acts only when the press is inside a DataGridCell that is neither editing nor read-only
        /// and has a CheckBox somewhere in its visual tree.
        /// </summary>
        void OnPreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            var cell = VisualTreeHelpers.FindAncestor<DataGridCell>((DependencyObject)e.OriginalSource);
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                CurrentCell = new DataGridCellInfo(cell);
                var checkBox = FindVisualChild<CheckBox>(cell);
                if (checkBox != null)
                {
                    // The previous timer is stopped so its tick cannot re-enable double-clicks
                    // early. With clicks at 0 and 700 ms, the old timer would fire at 1000 ms,
                    // only 300 ms after the second click.
                    if (doubleClickTimer != null)
                    {
                        doubleClickTimer.Stop();
                        doubleClickTimer = null;
                    }

                    canDoubleClick = false;

                    // BeginEdit receives the mouse event as its editing trigger, CommitEdit writes
                    // the cell value at once, and Focus returns keyboard focus to the grid.
                    BeginEdit(e);
                    CommitEdit(DataGridEditingUnit.Cell, true);
                    Focus();

                    doubleClickTimer = new Timer();
                    doubleClickTimer.Interval = 1000;
                    // The tick stops the timer, so a running timer does not keep the grid alive.
                    doubleClickTimer.Tick += (timerSender, timerArgs) =>
                    {
                        ((Timer)timerSender).Stop();
                        canDoubleClick = true;
                    };
                    doubleClickTimer.Start();
                }
            }
        }

        /// <summary>
        /// While the flag is false, marking the event handled stops both the grid's own
        /// double-click handling and the routed event.
        /// </summary>
        protected override void OnPreviewMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!canDoubleClick)
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewMouseDoubleClick(e);
        }

        /// <summary>
        /// Depth-first search that returns the first TChild in child order, checking each child
        /// before descending into it; returns null when none is found.
        /// </summary>
        public static TChild FindVisualChild<TChild>(DependencyObject obj)
          where TChild : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is TChild)
                    return (TChild)child;

                else
                {
                    var childOfChild = FindVisualChild<TChild>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
    }
}
