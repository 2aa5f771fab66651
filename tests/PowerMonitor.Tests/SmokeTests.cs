using Xunit;
namespace PowerMonitor.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Builds() { TestEnv.Init(); Assert.StartsWith(TestEnv.Home, Paths.ConfigDir); }
    }
}
