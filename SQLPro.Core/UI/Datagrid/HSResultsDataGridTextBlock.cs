/*
 * Draws every "¶" mark in a grid cell's text in dark gray by rebuilding the text block's inlines
 * whenever its Text changes. A type-wide metadata override sends each Text change to
 * UpdateTextDrawing. While that method replaces the inlines, IsUpdatingInline stops the callback
 * from starting a second rebuild. Text without the mark is left as plain Text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SQLPro.Core.UI.Datagrid
{
    public class HSResultsDataGridTextBlock : TextBlock
    {
        /// <summary>
        /// True only while UpdateTextDrawing is replacing the inlines; the Text callback returns
        /// early while it is set.
        /// </summary>
        private bool IsUpdatingInline;

        // Our text on change event, set once for the type so it keeps no text block alive
        static HSResultsDataGridTextBlock()
        {
            TextBlock.TextProperty.OverrideMetadata(typeof(HSResultsDataGridTextBlock), new FrameworkPropertyMetadata((sender, args) => {

                HSResultsDataGridTextBlock textBlock = (HSResultsDataGridTextBlock)sender;
                if (textBlock.IsUpdatingInline) return;

                textBlock.UpdateTextDrawing();
            }));
        }

        public HSResultsDataGridTextBlock()
            : base()
        {
        }

        public void UpdateTextDrawing()
        {
            string value = this.Text;

            // Null or empty text has nothing to split, so the inlines are left untouched.
            if (string.IsNullOrEmpty(value)) return;

            string parsedString = "¶";
            int stringIndex = value.IndexOf(parsedString, StringComparison.CurrentCultureIgnoreCase);

            // Check if this contains our string parsed
            if (stringIndex < 0)
                return;

            IsUpdatingInline = true;
            Brush lineBreakerBrush = Brushes.DarkGray;

            Inlines.Clear();

            do
            {
                Inlines.AddRange(new Inline[] {
                    new System.Windows.Documents.Run(value.Substring(0, stringIndex)),
                    new Run(value.Substring(stringIndex, parsedString.Length)) { Foreground = lineBreakerBrush }
                });

                value = value.Substring(stringIndex + parsedString.Length);
                stringIndex = value.IndexOf(parsedString, StringComparison.CurrentCultureIgnoreCase);

            } while (stringIndex >= 0);

            Inlines.Add(new Run(value));
            IsUpdatingInline = false;
        }
    }
}
