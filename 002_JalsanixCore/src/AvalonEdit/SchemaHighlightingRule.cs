using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalsanix.Core.AvalonEdit
{
    // This class contains the highlighting information for drawing schema names
    public sealed class SchemaHighlightingRule : HighlightingRule
    {
        public SchemaHighlightingRule()
        {
            this.Color = new HighlightingColor()
            {
                Foreground = new CustomizedBrush(Theme.CurrentTheme.SchemaNameColor),
            };

            this.SetSchemas(new string[] { });
        }

        public void SetSchemas(IEnumerable<string> newSchemas)
        {
            string[] schemas = (newSchemas ?? new string[] { }).OrderByDescending(t => t.Length).ToArray();
            if (schemas.Length == 0)
            {
                Regex = new Regex("^$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
            else
            {
                // Whole names only, which may hold characters that mean something in a pattern.
                string pattern = string.Format("(?<!\\w)({0})(?!\\w)", string.Join("|", schemas.Select(Regex.Escape)));

                Regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            }
        }
    }
}
