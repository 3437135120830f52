using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Clients.LocalChanel;
using Clients.Reiss.Helpers;
using Clients.Reiss.Models;
using Clients.Reiss.Models.Order;
using Newtonsoft.Json;
using Plugin.App;
using Plugin.App.EventHandlers;
using Resto.Front.Api;
using Resto.Front.Api.Host;

namespace Plugin.Tests;

/// <summary>
/// ReissPlugin started on the stand-in host, its configuration file pointing at a local listener for the
/// Reiss service; the installer download never answers, so the app stays Starting and the watchdog waits.
/// </summary>
public sealed class PluginHost : IDisposable
{
    public static readonly Guid TerminalId = Guid.NewGuid();

    public PluginHost()
    {
        var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        File.WriteAllText(Path.Combine(directory, "reiss.json"),
            JsonConvert.SerializeObject(new ReissConfiguration { Reiss = { Url = Reiss.Url, Token = "token" } }));
        Reiss.Statuses["GET installer"] = 0;
        PluginContext.Operations = Operations;
        PluginContext.Notifications = Notifications;
        PluginContext.Integration = new IntegrationService(directory);
        Plugin = new ReissPlugin();
    }

    public ReissListener Reiss { get; } = new();
    public NotificationService Notifications { get; } = new();
    public OperationService Operations { get; } = new(new Restaurant("Ресторан"), new Terminal(TerminalId, "Касса"));
    public ReissPlugin Plugin { get; }

    /// <summary>
    /// Reiss (UI) is running: OrderHandler registers, then follows screens and orders
    /// </summary>
    public string Run()
    {
        RxHandlers.RunReissApp.OnNext(true);
        var registration = Reiss.Next("POST registration");
        SpinWait.SpinUntil(() => Notifications.Screens.HasObservers, 5000);
        return registration;
    }

    /// <summary>
    /// What the Reiss (UI) app does when it opens an order: one JSON line on the plug-in's pipe
    /// </summary>
    public static void Open(Guid orderId, params string[] dishes)
    {
        using var pipe = new NamedPipeClientStream(".", PipeServer.PipeName, PipeDirection.Out);
        pipe.Connect(1000);
        using var writer = new StreamWriter(pipe);
        writer.WriteLine(JsonConvert.SerializeObject(new ReissOrderHandler
        {
            OrderId = orderId,
            Order = new() { Items = dishes.Select(name => new Dish { Name = name, Amount = 1 }).ToList() }
        }));
    }

    public void Dispose()
    {
        RxHandlers.RunReissApp.OnNext(false);
        Plugin.Dispose();
        Reiss.Dispose();
    }
}
