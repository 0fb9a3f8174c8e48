/*
 * Lets callers enumerate a possibly null sequence by substituting an empty sequence of the same
 * element type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalsanix.Core.Extensions
{
    public static class CollectionHelper
    {
        public static IEnumerable<T> AsNotNull<T>(this IEnumerable<T> original)
        {
            return original ?? Enumerable.Empty<T>();
        }
    }
}
