using DataGenerator.Common.Helper;
using Xunit;

namespace DataGenerator.Tests
{
    public class OffsetHelperTests
    {
        [Fact]
        public void OffsetText_KeepsTheSignOfNegativeOffsets()
        {
            Assert.Equal("-03:30", new OffsetHelper { Offset = new TimeSpan(-3, -30, 0) }.Text);
            Assert.Equal("05:45", new OffsetHelper { Offset = new TimeSpan(5, 45, 0) }.ToString());
        }
    }
}
