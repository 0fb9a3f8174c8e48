/*
 * Returns the index of the first entry equal to the search string under ordinal case-insensitive
 * comparison, or -1 for a null list, an empty list or no match.
 */
using System;
using System.Collections.Generic;

namespace Jalsanix.Core.Extensions
{
    public static class ListExtensions
    {
        public static int IndexOfCaseInsensitiveString(this List<string> srcList, string searchFor)
        {
            if (null == srcList || srcList.Count == 0)
                return -1;

            for(int i = 0; i < srcList.Count; i++)
            {
                // A null searchFor never matches, while a null entry in the list throws.
                if (srcList[i].Equals(searchFor, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }
    }
}
