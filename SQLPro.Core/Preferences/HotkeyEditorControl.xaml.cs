/*
 * Lets the user record a keyboard shortcut by focusing a text box and pressing a key combination,
 * or reset it through a single action button. The Hotkey dependency property holds the result, and
 * the private hasKeyboardFocus flag tracks whether recording is in progress. Focus events and key
 * presses update that state, and then UpdateUIState redraws the prompt text and width. The action
 * button cancels while recording. Otherwise it toggles between DefaultHotkey and no shortcut.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalsanix.Core;

namespace SQLPro.Core.Preferences
{
    public partial class HotkeyEditorControl : UserControl
    {
        /// <summary>
        /// Two-way by default, so a bound settings value is written back when a shortcut is
        /// recorded. The change callback refreshes the UI even when a binding sets the value,
        /// because bindings skip the CLR setter.
        /// </summary>
        public static readonly DependencyProperty HotkeyProperty =
            DependencyProperty.Register(nameof(Hotkey), typeof(HSKeyboardShortcut), typeof(HotkeyEditorControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (sender, e) => ((HotkeyEditorControl) sender).UpdateUIState()));

        public HSKeyboardShortcut Hotkey
        {
            get => (HSKeyboardShortcut) GetValue(HotkeyProperty);
            set
            {
                SetValue(HotkeyProperty, value);
                UpdateUIState();
            }
        }

        public HSKeyboardShortcut DefaultHotkey { set; get; }

        public HotkeyEditorControl()
        {
            InitializeComponent();
            UpdateUIState();
        }

        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            var modifiers = Keyboard.Modifiers;
            var key = e.Key;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt+F
            // arrives as F plus the Alt modifier.
            if (key == Key.System) key = e.SystemKey;

            // Allow escape to cancel out of hotkey recording.
            if (key == Key.Escape)
            {
                Keyboard.ClearFocus();
                UpdateUIState();
                return;
            }

            // If no modifiers are pressed, and the user hits escape or delete, don't bother registering the hotkey. Just call it done and exit.
            if (modifiers == ModifierKeys.None)
            {
                if (key == Key.Delete || key == Key.Back || key == Key.Escape)
                {
                    // Focus is not cleared here, so the change callback finds hasKeyboardFocus
                    // still true and the box keeps showing the recording prompt.
                    Hotkey = null;
                    return;
                }
            }

            // Ignore modifier-only and non-printable keys
            if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin
                || key == Key.Clear || key == Key.OemClear || key == Key.Apps)
                return;

            Hotkey = new HSKeyboardShortcut(key, modifiers);
            // Clearing focus raises LostKeyboardFocus, which resets hasKeyboardFocus so the box
            // shows the new shortcut text.
            Keyboard.ClearFocus();
            UpdateUIState();
        }

        void UpdateUIState()
        {
            // Recording takes priority over showing the stored shortcut, so a focused box always
            // shows the prompt.
            if (hasKeyboardFocus)
            {
                HotkeyTextBox.Text = "Type New Shortcut";
                HotkeyTextBox.Width = Width - ActionButton.ActualWidth;
                ActionButton.Visibility = Visibility.Visible;
            }
            else if (Hotkey is null)
            {
                HotkeyTextBox.Text = "Record Shortcut";
                ActionButton.Visibility = Visibility.Visible;
            }
            else
            {
                HotkeyTextBox.Text = Hotkey.ToString(true);
                ActionButton.Visibility = Visibility.Visible;
            }

            // The text box fills whatever width the action button leaves in this control.
            HotkeyTextBox.Width = Width - ActionButton.ActualWidth;
        }

        private bool hasKeyboardFocus;

        private void HotkeyTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            hasKeyboardFocus = true;
            UpdateUIState();
        }

        private void HotkeyTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moving focus to the action button keeps recording active, so its click is treated as
            // Cancel rather than Restore or Clear.
            if (e.NewFocus == ActionButton)
                return;

            hasKeyboardFocus = false;
            UpdateUIState();
        }

        #region Action Button

        private void ActionButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (hasKeyboardFocus)
            {
                HotkeyTextBox.Text = "Cancel";
            }
            else if (DefaultHotkey != null && (Hotkey is null || !Hotkey.Equals(DefaultHotkey)))
            {
                HotkeyTextBox.Text = "Restore to Default";
            }
            else
            {
                HotkeyTextBox.Text = "Clear";
            }
        }

        private void ActionButton_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateUIState();
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            if (hasKeyboardFocus)
            {
                hasKeyboardFocus = false;
            }
            else
            {
                // For example, with DefaultHotkey Ctrl+K and Hotkey Ctrl+J, a click restores
                // Ctrl+K. The next click clears it to null, and the one after restores Ctrl+K
                // again. With no default set, every click clears.
                if (DefaultHotkey != null && (Hotkey is null || !Hotkey.Equals(DefaultHotkey)))
                {
                    Hotkey = DefaultHotkey;
                }
                else
                {
                    Hotkey = null;
                }
            }

            UpdateUIState();
        }

        #endregion
    }
}
