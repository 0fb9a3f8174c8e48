/*
 * Pairs a main button that raises this control's own Click event with a drop-down button that
 * opens PopupMenu beneath the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalsanix.Core.UI.Controls
{
    /// <summary>
    /// Interaction logic for HSButtonWithDropdown.xaml
    /// </summary>
    public partial class HSButtonWithDropdown : UserControl
    {
        public HSButtonWithDropdown()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty =
          DependencyProperty.Register(
            "Text", typeof(string), typeof(HSButtonWithDropdown),
            new PropertyMetadata(string.Empty));

        public string ShortcutText
        {
            get { return (string)GetValue(ShortcutTextProperty); }
            set { SetValue(ShortcutTextProperty, value); }
        }
        public static readonly DependencyProperty ShortcutTextProperty =
          DependencyProperty.Register(
            "ShortcutText", typeof(string), typeof(HSButtonWithDropdown),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Whatever ContextMenu is assigned here is shown by the drop-down button; null makes that
        /// button do nothing.
        /// </summary>
        public ContextMenu PopupMenu
        {
            get { return (ContextMenu)GetValue(PopupMenuProperty); }
            set { SetValue(PopupMenuProperty, value); }
        }
        public static readonly DependencyProperty PopupMenuProperty =
          DependencyProperty.Register(
            "PopupMenu", typeof(ContextMenu), typeof(HSButtonWithDropdown),
            new PropertyMetadata());

        /// <summary>
        /// Raised only from the main button, with the inner button as sender.
        /// </summary>
        public event RoutedEventHandler Click;

        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the inner click handled stops it bubbling further, so outer listeners see
            // only this control's Click event.
            e.Handled = true;

            if (null != Click)
                Click(sender, e);
        }

        private void ContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (PopupMenu == null)
                return;

            // Targeting the whole control rather than the arrow button places the menu under both
            // buttons, starting at the control's left edge.
            PopupMenu.PlacementTarget = this;
            PopupMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            PopupMenu.IsOpen = true;
        }
    }
}
