/*
 * Icons of the results grid's export and edit states. Blank placeholders until the artwork is
 * added: an image that draws nothing.
 */
using System.Windows.Media;

namespace Jalsanix.Icons.SVG.SQLPro
{
    public static class SQLProExportDrawingImage
    {
        /// <summary>
        /// Marks an edited cell (HSResultsDataGrid.xaml, Image.Source).
        /// </summary>
        public static readonly DrawingImage EditStatus = CreateBlank();

        private static DrawingImage CreateBlank()
        {
            var image = new DrawingImage(new DrawingGroup());
            image.Freeze();
            return image;
        }
    }
}
