// PLACEHOLDER: checks only that the test pipeline (build, xunit under Mono, result line) runs.
// The lead replaces this file with the real tests.
using System.Reflection;
using Xunit;

namespace melvania.Tests
{
    public class BuildSmokeTests
    {
        [Fact]
        public void LibraryAssemblyLoads()
        {
            Assert.Equal("melvania", Assembly.Load("melvania").GetName().Name);
        }
    }
}
