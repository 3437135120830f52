using System;
using System.IO;
using System.Threading;
using Clients.Reiss.Models;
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
    private readonly string _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public PluginHost()
    {
        Directory.CreateDirectory(_directory);
        File.WriteAllText(Path.Combine(_directory, "reiss.json"),
            JsonConvert.SerializeObject(new ReissConfiguration { Reiss = { Url = Reiss.Url, Token = "token" } }));
        Reiss.Statuses["GET installer"] = 0;
        PluginContext.Operations = Operations;
        PluginContext.Notifications = Notifications;
        PluginContext.Integration = new IntegrationService(_directory);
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

    public void Dispose()
    {
        RxHandlers.RunReissApp.OnNext(false);
        Plugin.Dispose();
        Reiss.Dispose();
        Directory.Delete(_directory, true);
    }
}
