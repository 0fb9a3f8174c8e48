/*
 * A TreeView subclass that adds two key behaviours to the database tree. Ctrl+Down goes to the
 * OnCtrlDown callback and never reaches the base TreeView. A plain Right arrow that the base
 * TreeView leaves unhandled expands the selected entry if it is collapsed. The selected entry's
 * expanded state is read before the base handler runs and again afterwards.
 */
using System.Windows.Input;

namespace Jalsanix.Core.UI
{
    public class DatabaseTreeView_Internal : System.Windows.Controls.TreeView
    {
        public delegate void CtrlDown();
        public CtrlDown OnCtrlDown { get; set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var item = this.SelectedItem;

            // This is the state before base.OnKeyDown runs. The check further down compares it
            // with the state afterwards.
            bool isExpanded = false;

            if (item != null && item is SQLProDatabaseTreeBaseEntry)
            {
                isExpanded = (item as SQLProDatabaseTreeBaseEntry).IsExpanded;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && Key.Down == e.Key && OnCtrlDown != null)
            {
                // Marking the key handled keeps base.OnKeyDown below from running, so the tree
                // does not also move the selection down.
                e.Handled = true;
                OnCtrlDown();
            }

            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }

            if (!e.Handled)
            {
                if (Key.Right == e.Key && Keyboard.Modifiers == ModifierKeys.None)
                {
                    if (item != null && item is SQLProDatabaseTreeBaseEntry)
                    {
                        // We are currently collapsed. We want to expand..
                        if (!isExpanded && !(item as SQLProDatabaseTreeBaseEntry).IsExpanded)
                        {
                            (item as SQLProDatabaseTreeBaseEntry).IsExpanded = true;
                        }
                    }
                }                
            }
        }
    }
}
