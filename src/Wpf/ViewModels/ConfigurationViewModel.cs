/*
 * Drives the plugin configuration view. The constructor creates a PluginConfigurationView, shows
 * it through the view manager and watches its ConfigurationIsLoaded flag; once that is true, the
 * encrypted configuration is sent into the view. Saving stores the configuration and notifies the
 * client of the terminal settings. A ReissException with code Conflict offers terminal
 * registration; the returned terminal is then stored, saved and notified again. Work runs behind a
 * lock with status text, and each handled outcome of saving and registering unlocks the view.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Clients.Reiss.Constans;
using Clients.Reiss.Enums;
using Clients.Reiss.Exceptions;
using Clients.Reiss.Interfaces;
using Clients.Reiss.Models;
using Plugin.App.Extensions;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using ReactiveUI;
using Resto.Front.Api.UI;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Wpf.ViewModels;

/// <summary>
/// View Модель конфигурации плагина
/// </summary>
public class ConfigurationViewModel : ReactiveObject
{
    private readonly ILogger _logger;
    private readonly IMessageService _messageService;
    private readonly IReissClient _reissClient;
    private readonly RemoteConfigurationService<ReissConfiguration> _configurationService;
    private readonly IPluginConfigurationView _configurationView;

    public ConfigurationViewModel(ILogger logger, RemoteConfigurationService<ReissConfiguration> configurationService, IReissClient reissClient, IViewManager viewManager, IMessageService messageService)
    {
        _logger = logger;
        _messageService = messageService;
        _reissClient = reissClient;
        _configurationService = configurationService;
        // Begins with the loading status until the view reports that the configuration has loaded.
        _configurationView = new PluginConfigurationView { OperationName = GeneralConstants.TERMINAL_CONFIGURATION_LOADING };
        _configurationView.PropertyChanged += ConfigurationViewOnPropertyChanged;
        viewManager.ShowConfigurationView(_configurationView);
        // The save command has no can-execute condition, so it can run again while an earlier save
        // is still in progress.
        _saveConfigurationCommand = ReactiveCommand.Create(SaveConfigurationExecute);
    }

    #region Команды

    private readonly ICommand _saveConfigurationCommand;

    public ICommand SaveConfigurationCommand => _saveConfigurationCommand;

    private void SaveConfigurationExecute()
    {
        // The view is locked synchronously before the asynchronous save begins, and
        // SaveConfigurationAsync unlocks it on every outcome.
        _configurationView.Lock(GeneralConstants.TERMINAL_CONFIGURATION_UPDATING);
        // Fire and forget: the command returns immediately, and errors are handled inside
        // SaveConfigurationAsync.
        SaveConfigurationAsync().WithoutAwait();
    }

    #endregion

    #region Обработчики

    private async Task SaveConfigurationAsync()
    {
        try
        {
            _logger?.Information("Start save configuration");

            if (_configurationService != null)
            {
                // Saving comes before the notification, so if the notification throws, the local
                // save remains in place and the catch blocks report the error.
                _configurationService.Save();
                _reissClient.NotifyTerminalConfigurationChanged(_configurationService.Configuration.Reiss.Terminal, _configurationService.Configuration.Reiss.Token);
            }

            _logger?.Information("Save configuration success");

            _configurationView.Unlock();
            // The view closes only when both saving and notifying succeed.
            _configurationView.Close();
        }
        catch (ReissException e)
        {
            _logger?.Warning("Save configuration warning. {@0}", e);

            switch (e.Code)
            {
                case ErrorType.Conflict:

                    _logger?.Information("Configuration checking");
                    _configurationView.Unlock();
                    // A conflict asks a yes/no question; only a yes answer runs
                    // RegistrationTerminal.
                    _messageService.ShowYesNo(GeneralConstants.CONFIGURATION_INVALID, async () => await RegistrationTerminal());

                    break;

                default:
                    // Uses the generic invalid-configuration text when the exception has no
                    // message.
                    _messageService.ShowWarning(e.Message ?? GeneralConstants.CONFIGURATION_INVALID,
                        GeneralConstants.CONFIGURATION_INVALID);
                    _configurationView.Unlock();
                    break;
            }
        }
        catch (Exception e)
        {
            _logger?.Error(e, "[{method}] SaveConfigurationAsync error.", nameof(SaveConfigurationAsync));
            _configurationView.Unlock();

            _messageService.ShowError(e.Message ?? "");
        }
    }

    private async Task RegistrationTerminal()
    {
        try
        {
            _configurationView.Lock(GeneralConstants.TERMINAL_REGISTRATION);
            // The registration request uses the view's token, which ties it to this view.
            var terminal = await _reissClient.PostTerminalRegistration(_configurationService.Configuration.Reiss.Terminal, token: _configurationView.Token);
            // The registered terminal replaces the stored one before saving, so the following
            // notification sends the registered data.
            _configurationService.Configuration.Reiss.Terminal = terminal;

            _configurationService.Save();
            _configurationView.Unlock();

            _logger?.Information("Terminal registration success");
            _reissClient.NotifyTerminalConfigurationChanged(_configurationService.Configuration.Reiss.Terminal, _configurationService.Configuration.Reiss.Token);
            // The view closes only after the user acknowledges the completion message.
            _messageService.ShowInformation(GeneralConstants.TERMINAL_CONFIGURATION_COMPLETE, GeneralConstants.TERMINAL_CONFIGURATION_TITLE, () => { _configurationView.Close(); });
        }
        catch (Exception e)
        {
            _configurationView.Unlock();
            _logger?.Error(e, "Terminal registration error");

            _messageService.ShowErrorTransparency(e.Message ?? "", GeneralConstants.TERMINAL_REGISTRATION_ERROR);
        }
    }


    private void ConfigurationViewOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Other property changes are ignored, and so is the loaded flag turning back to false.
        if (e.PropertyName is not nameof(_configurationView.ConfigurationIsLoaded) ||
            _configurationView.ConfigurationIsLoaded == false)
        {
            return;
        }

        try
        {
            var notifyMessage = new NotifyMessage
            {
                NotificationText = GeneralConstants.TERMINAL_CONFIGURATION_LOADING_OPEN
            };

            notifyMessage.SendMessage(_configurationView.Token);

            _logger?.Information("Send configuration");

            if (_configurationService != null)
            {
                _configurationView.Lock(GeneralConstants.TERMINAL_CONFIGURATION_SENDING);
                // SendConfiguration is synchronous, so the lock and unlock around it bracket the
                // entire transfer.
                SendConfiguration();
                _configurationView.Unlock();
            }
        }
        catch (Exception ex)
        {
            _logger?.Error(ex, "Get configuration error");
            _configurationView.AppendError(GeneralConstants.TERMINAL_CONFIGURATION_ERROR);
        }
    }

    /// <summary>
    /// The view receives the encrypted configuration in its string form.
    /// </summary>
    private void SendConfiguration() =>
        _configurationView.Configuration = _configurationService.EncryptedConfiguration.ToString();

    #endregion
}
