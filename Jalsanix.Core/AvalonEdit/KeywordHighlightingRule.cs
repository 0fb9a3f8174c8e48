/*
 * Highlights keywords in the editor in the theme's keyword colour, which is read once when the
 * rule is built. SetKeywords replaces the pattern with one that matches the new list as whole
 * words.
 */
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalsanix.Core.AvalonEdit
{
    // This class contains the highlighting information for drawing keywords
    public sealed class KeywordHighlightingRule : HighlightingRule
    {
        public KeywordHighlightingRule()
        {
            this.Color = new HighlightingColor()
            {
                Foreground = new CustomizedBrush(Theme.CurrentTheme.KeywordColor),
            };

            this.SetKeywords(new string[] { });
        }

        public void SetKeywords(IEnumerable<string> newKeywords)
        {
            Regex = WholeNamesRegex.For(newKeywords);
        }
    }
}
