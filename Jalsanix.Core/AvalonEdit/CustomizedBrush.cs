/*
 * Turns a System.Drawing colour from the theme into a WPF brush for AvalonEdit highlighting.
 */
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalsanix.Core.AvalonEdit
{
    // A highlighting brush in one of the theme's colours
    public sealed class CustomizedBrush : HighlightingBrush
    {
        private readonly System.Drawing.Color color;

        public CustomizedBrush(System.Drawing.Color color)
        {
            this.color = color;
        }

        /// <summary>
        /// Each call builds a new brush from the stored ARGB parts; freezing makes it read-only and
        /// usable from any thread.
        /// </summary>
        public override Brush GetBrush()
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }
    }
}
