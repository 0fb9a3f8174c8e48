/*
 * A password text box that keeps the real characters in a SecureString (Password), while its
 * visible Text holds only '●' mask characters. When AllowDisplayLastCharacter is set, a character
 * typed at the end stays readable until a one-second timer masks it. Typing, space, paste, Delete
 * and Backspace are caught in preview handlers and routed to AddToSecureString and
 * RemoveFromSecureString. These edit Password and Text at the same indexes, so the two keep equal
 * length and a caret index means the same position in both. Copy and Cut are blocked, and each
 * text change pushes the plain string from PasswordString into PasswordStringProperty for
 * bindings.
 */
using System;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalsanix.Core.UI.Controls
{
    public class HSPasswordBox : HSTextBox
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(SecureString), typeof(HSPasswordBox), new UIPropertyMetadata((SecureString)null));
        public static readonly DependencyProperty PasswordStringProperty = DependencyProperty.Register("PasswordString", typeof(string), typeof(HSPasswordBox), new UIPropertyMetadata(string.Empty, OnPasswordStringChanged));
        public static readonly DependencyProperty AllowDisplayLastCharacterProperty = DependencyProperty.Register("AllowDisplayLastCharacter", typeof(bool), typeof(HSPasswordBox), new UIPropertyMetadata(false));

        /// <summary>
        /// Restarted each time a character is shown unmasked; its tick masks the whole text again.
        /// </summary>
        private readonly DispatcherTimer _maskTimer;

        public HSPasswordBox()
        {
            PreviewTextInput += OnPreviewTextInput;
            PreviewKeyDown += OnPreviewKeyDown;
            CommandManager.AddPreviewExecutedHandler(this, PreviewExecutedHandler);

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPasteCommand));

            // The interval is 0 days, 0 hours, 0 minutes and 1 second.
            _maskTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 1)};
            _maskTimer.Tick += (sender, args) =>
                {
                    MaskAllDisplayText();
                };
        }

        public string PasswordString
        {
            get
            {
                return new NetworkCredential(string.Empty, Password).Password;
            }
            set
            {
                if (value == null)
                {
                    Password = null;
                    Text = string.Empty;
                    return;
                }

                // Setting "abc" stores a SecureString of those characters and sets Text to "●●●",
                // one mask per character, so indexes line up.
                var securePassword = new NetworkCredential(string.Empty, value).SecurePassword;
                Password = securePassword;
                Text = string.Empty.PadRight(value.Length, '●');
                MaskAllDisplayText();
            }
        }

        // A value set through the property system, as by a binding, becomes the password unless
        // it already is; the text changing sets the property back to the password.
        private static void OnPasswordStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (HSPasswordBox)d;
            // This comparison ends the round trip where OnTextChanged pushes the same string back
            // through this callback.
            if ((string)e.NewValue != passwordBox.PasswordString)
            {
                passwordBox.PasswordString = (string)e.NewValue;
            }
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // SetCurrentValue updates the value without replacing a binding on the property.
            SetCurrentValue(PasswordStringProperty, PasswordString);
        }

        public SecureString Password
        {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public bool AllowDisplayLastCharacter
        {
            get { return (bool)GetValue(AllowDisplayLastCharacterProperty); }
            set { SetValue(AllowDisplayLastCharacterProperty, value); }
        }

        private void OnPasteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasted text is inserted like typed text, replacing any selection. Marking the
            // command handled stops the base TextBox from putting the plain text into Text.
            var text = Clipboard.GetText();
            AddToSecureString(text);
            MaskAllDisplayText();
            e.Handled = true;
        }

        private static void PreviewExecutedHandler(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            // Cut would remove characters from Text without removing them from Password, and Copy
            // would only yield mask characters. Both are marked handled before the TextBox runs
            // them.
            if (executedRoutedEventArgs.Command == ApplicationCommands.Copy || executedRoutedEventArgs.Command == ApplicationCommands.Cut)
            {
                executedRoutedEventArgs.Handled = true;
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs textCompositionEventArgs)
        {
            // Line breaks are not added to Password; the event is left unhandled.
            if (textCompositionEventArgs.Text.Equals("\r") ||
                textCompositionEventArgs.Text.Equals("\n") ||
                textCompositionEventArgs.Text.Equals("\r\n"))
            {
                return;
            }
            
            AddToSecureString(textCompositionEventArgs.Text);
            textCompositionEventArgs.Handled = true;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // With Alt held the key is reported as Key.System, so the real key comes from
            // SystemKey.
            var key = keyEventArgs.Key == Key.System ? keyEventArgs.SystemKey : keyEventArgs.Key;
            switch (key)
            {
                // Space is inserted and handled here, on the key-down path.
                case Key.Space:
                    AddToSecureString(" ");
                    keyEventArgs.Handled = true;
                    break;
                case Key.Delete:
                case Key.Back:
                    // A selection is removed as a whole before any single-character case is tried.
                    if (SelectionLength > 0)
                    {
                        RemoveFromSecureString(SelectionStart, SelectionLength);
                    }
                    else if ((key == Key.Delete) && (CaretIndex < Text.Length))
                    {
                        RemoveFromSecureString(CaretIndex, 1);
                    }
                    else if ((key == Key.Back) && (CaretIndex > 0))
                    {
                        // Trace for a 4-character text with the caret at 2: caretIndex becomes 1,
                        // index 1 is removed, and the caret ends at 1. With the caret at the end
                        // of the text, the decrement is skipped.
                        int caretIndex = CaretIndex;
                        if (CaretIndex > 0 && CaretIndex < Text.Length)
                        {
                            caretIndex--;
                        }

                        RemoveFromSecureString(CaretIndex - 1, 1);
                        CaretIndex = caretIndex;
                    }
                    // Delete and Backspace are always handled, even when nothing is removed, so
                    // the base TextBox never edits Text by itself.
                    keyEventArgs.Handled = true;
                    break;
            }
        }

        private void AddToSecureString(string text)
        {
            // Typed or pasted text replaces the selection.
            if (SelectionLength > 0)
            {
                RemoveFromSecureString(SelectionStart, SelectionLength);
            }

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // The first insertion creates an empty SecureString to insert into.
            if (Password == null)
            {
                Password = new NetworkCredential(string.Empty, string.Empty).SecurePassword;
            }

            foreach (char c in text)
            {
                // Each character goes in at the current caret, and the caret moves past it, so
                // multi-character input keeps its order.
                int ci = CaretIndex;

                Password.InsertAt(ci, c);
                // Any character still shown unmasked is masked before the next one is added.
                MaskAllDisplayText();
                // A character is shown unmasked only when typed at the end of the text: Text "●●"
                // with the caret at 2 and 'x' typed becomes "●●x", then "●●●" when the timer
                // ticks.
                if (ci == Text.Length && AllowDisplayLastCharacter)
                {
                    _maskTimer.Stop();
                    _maskTimer.Start();
                    Text = Text.Insert(ci++, c.ToString());
                }
                else
                {
                    Text = Text.Insert(ci++, "●");
                }

                CaretIndex = ci;
            }
        }

        private void RemoveFromSecureString(int startIndex, int trimLength)
        {
            // The caret is saved because assigning Text moves it.
            int ci = CaretIndex;
            
            // Each RemoveAt at the same index shifts the later characters down: start 1 and length
            // 2 on "abcd" remove 'b' then 'c', leaving "ad".
            for (int i = 0; i < trimLength; ++i)
            {
                Password.RemoveAt(startIndex);
            }
            Text = Text.Remove(startIndex, trimLength);
            
            CaretIndex = ci;
        }

        private void MaskAllDisplayText()
        {
            // Stops any pending tick, because everything is masked right now.
            _maskTimer.Stop();

            int ci = CaretIndex;
            // The length stays the same, so Text still matches Password character for character.
            Text = new string('●', Text.Length);
            CaretIndex = ci;
        }
    }
}
