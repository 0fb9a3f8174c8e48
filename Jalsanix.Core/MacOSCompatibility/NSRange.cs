/*
 * Defines a location-and-length pair of unsigned integers. uint.MaxValue in either field serves as
 * the not-found marker. Also adds a string extension that cuts a substring by such a range and
 * returns the whole string when the range is not found.
 */
using System;

namespace Jalsanix.Core.MacOSCompatibility
{
    public struct NSRange
    {
        public const uint NotFound = uint.MaxValue; // Apple hmmm interesting.
        public uint Location { get; set; }
        public uint Length { get; set; }

        public static NSRange NotFoundRange
        {
            get { return new NSRange(NSRange.NotFound, NSRange.NotFound); }
        }

        public uint MaxRange
        {
            // The sum wraps in unsigned arithmetic when it passes uint.MaxValue.
            get { return Length + Location; }
        }

        public NSRange(int location, int length)
            : this((uint)location, (uint)length)
        {
        }

        public NSRange(uint location, uint length)
        {
            this.Location = location;
            this.Length = length;
        }

        /// <summary>
        /// The range is half-open. With Location 3 and Length 4, positions 3 through 6 are
        /// contained and 7 is not. A negative position compares as a long and so is always outside.
        /// </summary>
        public bool Contains(int position)
        {
            if (position < Location) return false;

            uint maxPosition = (Location + Length);
            if (position >= maxPosition) return false;

            return true;
        }

        public override string ToString()
        {
            return String.Format("Location: {0}, Length: {1}", this.Location.ToString(), this.Length.ToString());
        }
    }

	public static class Extensions
	{
		/// <summary>
		/// Returns the substring of string using the specified range
		/// </summary>
		/// <param name="targetString"></param>
		/// <param name="range"></param>
		/// <returns></returns>
		public static string SubstringWithRange(this string targetString, NSRange range)
		{
			// A not-found marker in either field returns the input unchanged rather than throwing.
			if (NSRange.NotFound == range.Location || NSRange.NotFound == range.Length)
				return targetString;

			return targetString.Substring((int)range.Location, (int)range.Length);
		}
	}
}
