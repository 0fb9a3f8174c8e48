using System.Collections.Generic;
using Jalsanix.Core.MacOSCompatibility;
using Xunit;

namespace SQLPro.Tests.JalsanixCore
{
    public class IndexSetTests
    {
        // The results grid's edit tracking takes the first index as the lowest.
        [Fact]
        public void IndexSetStaysOrderedWithoutRepeatsHoweverBuilt()
        {
            var set = new NSIndexSet(new List<uint> { 5, 2, 5 });
            set.AddRange(new uint[] { 1, 2 });

            Assert.Equal(new uint[] { 1, 2, 5 }, set);
        }
    }
}
