using Xunit;

namespace Logistik.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void Placeholder() { }
    }
}
