/*
 * Sets up the plug-in created by the host. It starts a daily file log in the plug-in data folder,
 * builds the Autofac container, and fills the terminal configuration from the host when the file
 * has none. It then creates every registered type marked Precreation, adds two plug-in menu
 * buttons, and starts the Reiss app and its watchdog. Dispose stops the watchdog and waits for it,
 * then removes the buttons and disposes the container.
 */
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using Autofac;
using Clients.LocalChanel;
using Clients.LocalChanel.Interfaces;
using Clients.Reiss;
using Clients.Reiss.Interfaces;
using Clients.Reiss.Models;
using Plugin.App.EventHandlers;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Serilog;
using ResourceService = Plugin.App.Services.ResourceService;

namespace Plugin.App;

/// <summary>
/// Плагин Reiss, создаваемый кассой
/// </summary>
public sealed class ReissPlugin : IFrontPlugin
{
    /// <summary>
    /// Disposing this collection disposes every menu button it holds.
    /// </summary>
    private readonly CompositeDisposable _buttons = [];
    private readonly IReissManaged _reissManaged;

    /// <summary>
    /// Контейнер служб плагина
    /// </summary>
    internal IContainer Container { get; }

    public ReissPlugin()
    {
        var directory = PluginContext.Integration.GetDataStorageDirectoryPath();
        // The Day rolling interval writes one file per day, with the date inserted before the
        // extension.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(directory, "logs", "reiss-.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger();

        var builder = new ContainerBuilder();
        builder.RegisterInstance(Log.Logger).As<ILogger>();
        builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>();
        builder.RegisterInstance(PluginContext.Integration).As<IPluginIntegrationService>();
        // The file is read once here; all later resolutions share this one instance.
        builder.RegisterInstance(new RemoteConfigurationService<ReissConfiguration>(Path.Combine(directory, "reiss.json")));
        // The property returns the same object each time, so a change made below is also seen by
        // ReissClient.
        builder.Register(c => c.Resolve<RemoteConfigurationService<ReissConfiguration>>().Configuration);
        // Not a single instance: each resolution creates a new client with its own HttpClient.
        builder.RegisterType<ReissClient>().As<IReissClient>();
        // A single instance, so StopServer stops the same server that StartServer started.
        builder.RegisterType<PipeServer>().As<IPipeServer>().SingleInstance();
        builder.RegisterType<ReissManaged>().As<IReissManaged>().SingleInstance();
        builder.RegisterType<ViewService>().As<IViewService>();
        builder.RegisterType<DialogService>().As<IDialogService>();
        builder.RegisterType<MessageService>().As<IMessageService>();
        // Registered as the SDK's abstract ResourceService, the type that DialogService asks for.
        builder.RegisterType<ResourceService>().As<Sdk.Wpf.Services.ResourceService>().SingleInstance();
        builder.RegisterType<MainViewModel>();
        builder.RegisterType<ConfigurationViewModel>();
        // A single instance, so the copy created below is the same one later resolved as
        // OrderHandler or IEventsHandler.
        builder.RegisterType<OrderHandler>().AsSelf().As<IEventsHandler>().SingleInstance();
        Container = builder.Build();

        var configuration = Container.Resolve<ReissConfiguration>();
        // Only fills a missing terminal; nothing here writes it back to the file.
        configuration.Reiss.Terminal ??= PluginContext.Operations.GetTerminalConfiguration();

        // Types are taken from each registration's LimitType. A type marked Precreation but not
        // registered is never created.
        foreach (var handler in Container.ComponentRegistry.Registrations
                     .Select(r => r.Activator.LimitType)
                     .Where(t => t.IsDefined(typeof(PrecreationAttribute), false)))
        {
            // For single-instance types, the container keeps the created object alive.
            Container.Resolve(handler);
        }

        _buttons.Add(PluginContext.Operations.AddButtonToPluginsMenu("Reiss (UI)", _ => Container.Resolve<IDialogService>().ShowDialog<MainViewModel>()));
        _buttons.Add(PluginContext.Operations.AddButtonToPluginsMenu("Reiss: конфигурация", p => Container.Resolve<IViewService>().ShowReissConfiguration(p.vm)));

        _reissManaged = Container.Resolve<IReissManaged>();
        // The constructor does not wait; a failure is only logged.
        _reissManaged.RunApp().WithoutAwait();
        _reissManaged.StartWatchdog();
    }

    public void Dispose()
    {
        // Waits until the watchdog has stopped before the container that owns it is disposed.
        _reissManaged.StopWatchdog().GetAwaiter().GetResult();
        _buttons.Dispose();
        Container.Dispose();
    }
}
