/*
 * Highlights column names in the editor in the theme's column-name colour. SetColumnNames swaps in
 * a whole-word, case-insensitive pattern built from the given names.
 */
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalsanix.Core.AvalonEdit
{
    // This class contains the highlighting information for drawing column names
    public sealed class ColumnHighlightingRule : HighlightingRule
    {
        public ColumnHighlightingRule()
        {
            this.Color = new HighlightingColor()
            {
                Foreground = new CustomizedBrush(Theme.CurrentTheme.ColumnNameColor),
            };

            this.SetColumnNames(new string[] { });
        }

        /// <summary>
        /// Replaces the whole list; a null list throws while the pattern is being built.
        /// </summary>
        public void SetColumnNames(IEnumerable<string> newColumnNames)
        {
            Regex = WholeNamesRegex.For(newColumnNames);
        }
    }
}
