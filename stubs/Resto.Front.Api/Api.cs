// Stand-in for the POS host's plug-in API (not served): only the members that the plug-in calls.
using System;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.UI;

namespace Resto.Front.Api;

/// <summary>Службы хоста, заданные хостом до создания плагина.</summary>
public static class PluginContext
{
    public static IOperationService Operations { get; set; } = null!;
    public static INotificationService Notifications { get; set; } = null!;
    public static IPluginIntegrationService Integration { get; set; } = null!;
}

/// <summary>Плагин, создаваемый хостом.</summary>
public interface IFrontPlugin : IDisposable;

/// <summary>Принтер чеков кассы.</summary>
public interface IReceiptPrinter;

/// <summary>Операции хоста.</summary>
public interface IOperationService
{
    IRestaurant GetHostRestaurant();
    ITerminal GetHostTerminal();
    void AddNotificationMessage(string message, string source, TimeSpan displayDuration);
    IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
}

/// <summary>События хоста.</summary>
public interface INotificationService
{
    IObservable<IScreen> ScreenChanged { get; }
}

/// <summary>Сведения хоста о плагине.</summary>
public interface IPluginIntegrationService
{
    string GetDataStorageDirectoryPath();
}
