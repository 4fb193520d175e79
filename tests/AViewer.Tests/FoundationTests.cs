using AViewer.Entitys;
using Xunit;

namespace AViewer.Tests
{
    /// <summary>
    /// The program's own foundation as the contact list uses it.
    /// </summary>
    public class FoundationTests
    {
        public FoundationTests()
        {
            TestEnvironment.Init();
        }

        [Theory]
        [InlineData("alice", "A")]
        [InlineData("张三", "Z")]
        [InlineData("3M", "#")]
        public void ContactsAreGroupedByTheInitialOfTheirName(string realName, string capital)
        {
            Assert.Equal(capital, new User { RealName = realName }.Capital);
        }
    }
}
