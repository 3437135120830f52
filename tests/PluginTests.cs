using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

public class PluginTests
{
    [Fact]
    public void StartAddsButtonsAndCreatesOrderHandlerAndDisposeRemovesButtons()
    {
        var host = new PluginHost();
        Assert.Equal(2, host.Operations.Buttons.Count);

        Assert.Contains(PluginHost.TerminalId.ToString(), host.Run());

        host.Dispose();
        Assert.Empty(host.Operations.Buttons);
    }
}
