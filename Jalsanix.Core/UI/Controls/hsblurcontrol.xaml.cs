/*
 * Draws evenly spaced, semi-transparent slanted stripes across a canvas to give a hatched overlay.
 * The stripes are rebuilt from scratch whenever the canvas size changes or RefreshLines is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Jalsanix.Core.UI.Controls
{
    /// <summary>
    /// Interaction logic for HSBlurControl.xaml
    /// </summary>
    public partial class HSBlurControl : UserControl
    {
        public HSBlurControl()
        {
            InitializeComponent();
        }

        private void LinesCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.RefreshLines();
        }

        public void RefreshLines()
        {
            // A hidden control keeps its old lines, and the only automatic refresh here is on a
            // size change.
            if (this.Visibility != Visibility.Visible)
                return;

            // Remove all current lines
            while (LinesCanvas.Children.Count != 0)
            {
                LinesCanvas.Children.RemoveAt(0);
            }

            // BLur settings
            int gap = 40; // This is the gap for each line..
            // Starting ten gaps left of zero lets stripes that begin off-canvas slant into view
            // and cover the left edge.
            int lineIndex = -10;
            // For a width of 200, indexes -10 through 5 pass this test, so 16 lines are drawn and
            // the last starts at x = 200.
            while (gap * lineIndex <= this.ActualWidth)
            {
                Line line = new Line();
                line.X1 = gap * lineIndex;
                // Each stripe leans 190 units to the right over the full height.
                line.X2 = line.X1 + 190;
                line.Y1 = -5;
                // Overshooting both top and bottom by 5 hides the ends of the thick stroke.
                line.Y2 = this.ActualHeight + 5;

                line.StrokeThickness = 12;
					// gray with alpha
				line.Stroke = (SolidColorBrush)new BrushConverter().ConvertFrom("#7f888888");

                // Add the line
                LinesCanvas.Children.Add(line);
                ++lineIndex;
            }
        }
    }
}
