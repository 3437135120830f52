using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Clients.Reiss;
using Clients.Reiss.Models;
using Plugin.App.EventHandlers;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.Sdk.Services;
using Resto.Front.Api.Host;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

public class PluginTests
{
    [Fact]
    public void StartAddsButtonsAndCreatesOrderHandlerAndDisposeRemovesButtons()
    {
        var host = new PluginHost();
        // The plug-in adds two buttons to the plugins menu while it is being constructed, before
        // anything is run.
        Assert.Equal(2, host.Operations.Buttons.Count);

        // A failed registration is tried again when Reiss (UI) is next reported running
        host.Reiss.Statuses["POST registration"] = 500;
        // Registration answers 500 here. The listener still records the request before answering,
        // so Next sees it.
        RxHandlers.RunReissApp.OnNext(true);
        host.Reiss.Next("POST registration");
        // Removing the route brings back the default 200. The next published true must register
        // again, and its body has to carry the terminal id.
        host.Reiss.Statuses.Remove("POST registration");
        Assert.Contains(PluginHost.TerminalId.ToString(), host.Run());

        host.Dispose();
        // Dispose publishes false and disposes the plug-in. Each button's disposable then removes
        // its caption from Buttons.
        Assert.Empty(host.Operations.Buttons);
    }

    [Fact]
    public void OrderOpenedInReissIsShownWithStatusOfScreen()
    {
        using var host = new PluginHost();
        host.Run();
        var orderId = Guid.NewGuid();

        // An edit screen, then a pipe line for the same order, gives a POST whose JSON carries
        // Status "Order".
        host.Notifications.Screens.OnNext(new OrderEditScreen(new Order(orderId)));
        PluginHost.Open(orderId, "Burger");
        Assert.Contains("\"Status\":\"Order\"", host.Reiss.Next("POST order"));

        host.Notifications.Screens.OnNext(new OrderPayScreen(new Order(orderId)));
        // A line for another order id must post nothing. A POST holding "Tea" would also start
        // with "POST order", so Next would return it first and the assertion would fail.
        PluginHost.Open(Guid.NewGuid(), "Tea");
        PluginHost.Open(orderId, "Burger");
        var shown = host.Reiss.Next("POST order");
        Assert.Contains("\"Status\":\"Pay\"", shown);
        Assert.DoesNotContain("Tea", shown);

        // A line with no dishes for the shown order makes the plug-in delete it. The recorded text
        // is just "DELETE order", because the empty body is trimmed away.
        PluginHost.Open(orderId);
        Assert.Equal("DELETE order", host.Reiss.Next("DELETE"));
    }

    [Fact]
    public void OtherScreenHidesOrderAndStoppedAppStopsPipeServer()
    {
        using var host = new PluginHost();
        host.Run();

        // Any screen that is neither the edit nor the pay screen hides the order.
        host.Notifications.Screens.OnNext(new Screen());
        Assert.Equal("DELETE order", host.Reiss.Next("DELETE"));

        RxHandlers.RunReissApp.OnNext(false);
        // Once false is published the pipe server is gone, so Connect(1000) in Open times out and
        // throws.
        Assert.ThrowsAny<Exception>(() => PluginHost.Open(Guid.NewGuid()));

        // Running again: the screen is followed once, not once per run
        host.Run();
        host.Notifications.Screens.OnNext(new Screen());
        Assert.Equal("DELETE order", host.Reiss.Next("DELETE"));
        // One screen change must give exactly one DELETE. A second subscription would send
        // another, and then Next would not return "none" within one second.
        Assert.Equal("none", host.Reiss.Next("DELETE", 1000));
    }

    [Fact]
    public void SavedConfigurationRecreatesClientOnNewUrl()
    {
        using var host = new PluginHost();
        using var other = new ReissListener();
        host.Run();

        // The configuration service is taken from the plug-in's Autofac container. Saving it with
        // a new Url must make later calls go to the other listener.
        var configuration = host.Plugin.Container.Resolve<RemoteConfigurationService<ReissConfiguration>>();
        configuration.Configuration.Reiss.Url = other.Url;
        configuration.Save();

        host.Notifications.Screens.OnNext(new Screen());
        Assert.Equal("DELETE order", other.Next("DELETE"));
    }

    [Fact]
    public async Task FailedRunIsStoppedByWatchdog()
    {
        // The installer download answers 500, so running the app fails. published collects every
        // value sent on RunReissApp from here on.
        using var reiss = new ReissListener { Statuses = { ["GET installer"] = 500 } };
        var published = new List<bool>();
        using var subscription = RxHandlers.RunReissApp.Subscribe(published.Add);
        var managed = new ReissManaged(Log.Logger, new ReissClient(new ReissConfiguration { Reiss = { Url = reiss.Url } }),
            new IntegrationService(Path.GetTempPath()));

        await managed.RunApp();
        // A failed run publishes nothing by itself.
        Assert.Empty(published);

        // Failed, no process: the watchdog stops the app
        managed.StartWatchdog();
        Assert.True(SpinWait.SpinUntil(() => published.Count > 0, 5000));
        // With the run failed and no process, the watchdog publishes a single false within five
        // seconds.
        Assert.Equal([false], published);

        var stop = managed.StopWatchdog();
        // Task.WhenAny returns whichever task finishes first, so this checks that StopWatchdog
        // completes within five seconds.
        Assert.Same(stop, await Task.WhenAny(stop, Task.Delay(5000)));

        // Stopped while starting: it stays stopped and the watchdog leaves it so
        reiss.Statuses["GET installer"] = 0;
        var stopped = new ReissManaged(Log.Logger, new ReissClient(new ReissConfiguration { Reiss = { Url = reiss.Url } }),
            new IntegrationService(Path.GetTempPath()));
        var run = stopped.RunApp();
        await stopped.StopApp();
        await run;
        stopped.StartWatchdog();
        // published already holds one value. This allows one more in all, but fails if the
        // watchdog keeps publishing during one second.
        Assert.False(SpinWait.SpinUntil(() => published.Count > 2, 1000));
        await stopped.StopWatchdog();
    }

    [Fact]
    public void HostTerminalAndOrderAreConverted()
    {
        var terminalId = Guid.NewGuid();
        // GetTerminalConfiguration takes the restaurant name, the terminal name and the terminal
        // id as a string.
        var terminal = new OperationService(new Restaurant("Ресторан"), new Terminal(terminalId, "Касса")).GetTerminalConfiguration();
        Assert.Equal(("Ресторан", "Касса", terminalId.ToString()), (terminal.IikoRestaurantName, terminal.Name, terminal.IikoTerminalId));

        var order = new Order(Guid.NewGuid()) { Items = { new ProductItem("Burger", 2, 300) } };
        // An order with no payment items converts with status Order. Amount is kept and ResultSum
        // becomes Sum, so 2 burgers for 300 give (2, 300).
        var converted = order.Convert();
        Assert.Equal(OrderStatus.Order, converted.Status);
        Assert.Equal(("Burger", 2m, 300m), (converted.Items[0].Name, converted.Items[0].Amount, converted.Items[0].Sum));

        order.PaymentItems.Add(new PaymentItem());
        // Adding any payment item switches the converted status to Pay.
        Assert.Equal(OrderStatus.Pay, order.Convert().Status);
    }

    [Fact]
    public async Task BackgroundProcessGivesExitCodeAndExitedProcessIsKilled()
    {
        var result = new TaskCompletionSource<ProcessResult>();
        // /bin/false exits with 1, so the result handed back through the TaskCompletionSource is
        // not a success. Exit codes 0 and 3010 both count as success.
        ProcessHelper.CreateProcess("/bin/false", false, true, result);
        Assert.False((await result.Task).Success);
        Assert.True(new ProcessResult(0).Success && new ProcessResult(3010).Success);

        var exited = Process.Start("/bin/true")!;
        exited.WaitForExit();
        // Kill returns true for a process that has already exited, and also for null.
        Assert.True(ProcessHelper.Kill(exited));
        Assert.True(ProcessHelper.Kill(null));
    }
}
