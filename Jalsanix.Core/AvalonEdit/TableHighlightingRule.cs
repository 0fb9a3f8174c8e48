/*
 * Colours table names in AvalonEdit-highlighted text with the current theme's table-name colour.
 * The constructor sets the colour and starts with an empty name list. Each later SetTableNames
 * call rebuilds the rule's regex from the new names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalsanix.Core.AvalonEdit
{
    // This class contains the highlighting information for drawing the highlighted syntax
    public sealed class TableHighlightingRule : HighlightingRule
    {
        public TableHighlightingRule()
        {
            this.Color = new HighlightingColor()
            {
                Foreground = new CustomizedBrush(Theme.CurrentTheme.TableNameColor),
            };                

            this.SetTableNames(new string[] { });
        }

        public void SetTableNames(IEnumerable<string> newTableNames)
        {
            // Longest names come first, so that when two names can match at the same spot, the
            // longer one wins.
            string[] tableNames = newTableNames.OrderByDescending(t => t.Length).ToArray();
            if (tableNames.Length == 0)
            {
                // With no names, this pattern matches only an empty string, so nothing gets
                // coloured.
                Regex = new Regex("^$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
            else
            {
                // Names are escaped so that symbols inside them match literally. The lookahead
                // requires an end, semicolon, dot or whitespace after the name but leaves that
                // character out of the match.
                string pattern = string.Format("(^|\\s|\\.|)({0})(?=$|;|\\.|\\s)", string.Join("|", tableNames.Select(Regex.Escape)));

                Regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
        }
    }
}
