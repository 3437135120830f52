using Xunit;

namespace Plugin.Tests;

public class PluginTests
{
    [Fact]
    public void Placeholder() => Assert.True(true);
}
