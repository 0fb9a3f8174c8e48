/*
 * Structs matching the field order of the Win32 MINMAXINFO, POINT and RECT, so native window data
 * can be read field by field.
 */
namespace Jalsanix.Core.Helpers
{
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    public struct POINT
    {
        public int x;
        public int y;
    }

    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
