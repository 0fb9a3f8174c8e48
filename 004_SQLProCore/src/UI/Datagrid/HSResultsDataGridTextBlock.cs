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
        private bool IsUpdatingInline;

        public HSResultsDataGridTextBlock()
            : base()
        {
            // Subscribe to our text on change even
            DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock)).AddValueChanged(this, (sender, args) => {

                if (IsUpdatingInline) return;

                UpdateTextDrawing();
            });
        }

        public void UpdateTextDrawing()
        {
            string value = this.Text;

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
