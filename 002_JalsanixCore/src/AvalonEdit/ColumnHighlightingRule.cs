using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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

        public void SetColumnNames(IEnumerable<string> newColumnNames)
        {
            string[] columnNames = newColumnNames.OrderByDescending(t => t.Length).ToArray();
            if (columnNames.Length == 0)
            {
                Regex = new Regex("^$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
            else
            {
                // Whole names only, which may hold characters that mean something in a pattern.
                string pattern = string.Format("(?<!\\w)({0})(?!\\w)", string.Join("|", columnNames.Select(Regex.Escape)));

                Regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
        }
    }
}
