/*
 * Represents a fixed key plus modifier combination, formats it as text such as Ctrl+Shift+F, and
 * copies it onto a WPF menu item and its key binding. Equality and hashing both follow the key and
 * modifiers, so shortcuts can be compared or used as dictionary keys.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalsanix.Core
{
    /// <summary>
    /// Wrapper around keyboard shortcut
    /// </summary>
    public class HSKeyboardShortcut
    {
        /// <summary>
        /// Populate a menu item with a keyboard shortcut
        /// </summary>
        public static void PopulateMenuItem(HSKeyboardShortcut shortcut, MenuItem menuItem, KeyBinding keyBinding)
        {
            // A null shortcut clears the gesture text and sets the binding to Key.None with no
            // modifiers.
            if (shortcut != null)
            {
                menuItem.InputGestureText = shortcut.ToString();
                keyBinding.Key = shortcut.Key;
                keyBinding.Modifiers = shortcut.Modifiers;
            }
            else
            {
                menuItem.InputGestureText = string.Empty;
                keyBinding.Key = Key.None;
                keyBinding.Modifiers = ModifierKeys.None;
            }
        }

        #region Properties

        public Key Key { get; }

        public ModifierKeys Modifiers { get; }

        /// <summary>
        /// Key and Modifiers are get-only, so the copy is a separate instance that compares equal
        /// to this one.
        /// </summary>
        public HSKeyboardShortcut Copy
        {
            get
            {
                return new HSKeyboardShortcut(this.Key, this.Modifiers);
            }
        }

        #endregion

        public HSKeyboardShortcut(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }
        

        public override bool Equals(object obj)
        {
            if (!(obj is HSKeyboardShortcut))
                return false;

            HSKeyboardShortcut other = obj as HSKeyboardShortcut;

            if (!other.Key.Equals(Key))
                return false;

            if (!other.Modifiers.Equals(Modifiers))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes the compact text form, which depends only on Key and Modifiers, so instances
            // that Equals treats as equal hash the same.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool includeSpace)
        {
            StringBuilder builder = new StringBuilder();

            // Modifiers are written in a fixed order, Ctrl, Shift, Alt, Win, then the key name.
            // For Key.F with Control and Shift this gives Ctrl + Shift + F, and without
            // includeSpace every whitespace run is removed, giving Ctrl+Shift+F.
            if (Modifiers.HasFlag(ModifierKeys.Control))
                builder.Append("Ctrl + ");
            if (Modifiers.HasFlag(ModifierKeys.Shift))
                builder.Append("Shift + ");
            if (Modifiers.HasFlag(ModifierKeys.Alt))
                builder.Append("Alt + ");
            if (Modifiers.HasFlag(ModifierKeys.Windows))
                builder.Append("Win + ");

            builder.Append(Key);

            string text = builder.ToString();
            if (!includeSpace)
                text = Regex.Replace(text, @"\s+", "");

            return text;
        }
    }
}
