/*
 * Opens the configuration dialog; the dialog service builds a ConfigurationViewModel and passes
 * the front's view manager as the constructor parameter named viewManager.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api.UI;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Services;

/// <summary>
/// Сервис упралвения View
/// </summary>
public class ViewService : IViewService
{
    private readonly IDialogService _dialogService;
    private readonly ILogger _logger;

    public ViewService(IDialogService dialogService, ILogger logger)
    {
        _dialogService = dialogService;
        _logger = logger;
    }

    /// <summary>
    /// Открытие View Конфигурации.
    /// </summary>
    public void ShowReissConfiguration(IViewManager viewManager)
    {
        _dialogService.ShowDialog<ConfigurationViewModel>(new NamedParameter("viewManager", viewManager));
    }
}
