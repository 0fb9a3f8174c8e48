/*
 * Keeps a list of unsigned indexes free of duplicates and in ascending order after every Add or
 * AddRange made through this type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalsanix.Core.MacOSCompatibility
{
    public class NSIndexSet : List<uint>
    {
        public NSIndexSet()
            : base()
        {
        }

        public NSIndexSet(List<uint> values)
        {
            this.AddRange(values);
        }

        /// <summary>
        /// This method hides List.Add rather than overriding it, so calls made through a
        /// List&lt;uint&gt; reference skip the duplicate check and the sort.
        /// </summary>
        public new void Add(uint value)
        {
            if (!this.Contains(value))
            {
                base.Add(value);
                base.Sort();
            }
        }

        /// <summary>
        /// Values already present are filtered out, and the whole list is then re-sorted. The
        /// constructor relies on this method, so its input is deduplicated the same way.
        /// </summary>
        public void AddRange(IEnumerable<uint> range)
        {
            base.AddRange(range.Where(x => !this.Contains(x)));
            base.Sort();
        }
    }
}
