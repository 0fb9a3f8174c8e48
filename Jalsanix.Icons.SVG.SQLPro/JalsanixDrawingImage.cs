/*
 * Shared icon glyphs, shown as TextBlock text in the "Jalsanix Fonts" font. Blank placeholders
 * until the glyphs are added.
 */
namespace Jalsanix.Icons.SVG.SQLPro
{
    public static class JalsanixDrawingImage
    {
        public static readonly string ExpandToRightSideForward = string.Empty;
        public static readonly string Checkmark = string.Empty;
    }
}
