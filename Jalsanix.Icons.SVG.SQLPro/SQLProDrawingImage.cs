/*
 * Icon glyphs of the program, shown as TextBlock text in the "Jalsanix Fonts" font. Blank
 * placeholders until the glyphs are added.
 */
namespace Jalsanix.Icons.SVG.SQLPro
{
    public static class SQLProDrawingImage
    {
        public static readonly string OpenExternal = string.Empty;
        public static readonly string Refresh = string.Empty;
    }
}
