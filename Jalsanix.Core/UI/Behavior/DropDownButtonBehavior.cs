/*
 * Makes a plain Button open its context menu below itself on a left click. A flag keeps a second
 * click from reopening the menu while it is showing, and a Closed handler is attached for each
 * opening and detached again when the menu closes.
 */
namespace Jalsanix.Core.UI.Behavior
{
    using System.Windows;
    using Controls;
    using System.Windows.Interactivity;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class DropDownButtonBehavior : Behavior<Button>
    {
        private bool isContextMenuOpen = false;
        public object target;

        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();
            // Passing true lets the handler run even after another handler has marked the click as
            // handled.
            this.AssociatedObject.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.AssociatedObject_Click), true);
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            // The flag check stops a click while the menu is open from adding another Closed
            // handler and opening the menu again.
            if ((button != null)
                && button.ContextMenu != null
                && !this.isContextMenuOpen)
            {
                // This setter throws a NotSupportedException Workaround: Add a listener
                // (ContextMenu_Closed) to the ContextMenu's Closed event and set this.isContextMenuOpen
                // to false inside the listener.

                // Workaroud
                button.ContextMenu.AddHandler(ContextMenu.ClosedEvent, new RoutedEventHandler(this.ContextMenu_Closed), true);
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
                this.isContextMenuOpen = true;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // A fresh delegate for the same instance method compares equal, so this removes the
            // handler added in OnAttached.
            this.AssociatedObject.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.AssociatedObject_Click));
        }
        #endregion

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            this.isContextMenuOpen = false;

            var contextMenu = sender as ContextMenu;

            if (contextMenu != null)
            {
                // The handler is removed on each close because the next click adds it again.
                contextMenu.RemoveHandler(ContextMenu.ClosedEvent, new RoutedEventHandler(this.ContextMenu_Closed));
            }
        }
    }
}
