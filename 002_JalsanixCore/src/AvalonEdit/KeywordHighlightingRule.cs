using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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
            string[] keywords = newKeywords.OrderByDescending(t => t.Length).ToArray();
            if (keywords.Length == 0)
            {
                Regex = new Regex("^$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
            else
            {
                // Whole names only, which may hold characters that mean something in a pattern.
                string pattern = string.Format("(?<!\\w)({0})(?!\\w)", string.Join("|", keywords.Select(Regex.Escape)));

                Regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
        }
    }
}
