/*
 * Highlights schema names in the theme's schema-name colour, which is read once at construction.
 * SetSchemas rebuilds the whole-word pattern from the new names.
 */
using System.Collections.Generic;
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

        /// <summary>
        /// Unlike the column and keyword rules, a null list here counts as no schemas.
        /// </summary>
        public void SetSchemas(IEnumerable<string> newSchemas)
        {
            Regex = WholeNamesRegex.For(newSchemas ?? new string[] { });
        }
    }
}
