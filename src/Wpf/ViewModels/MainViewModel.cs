/*
 * Exposes two commands that start and stop the external UI through IReissManaged. Both are
 * fire-and-forget: the command returns at once, and RunApp or StopApp check the current state
 * themselves, so a click while already starting or already stopped does nothing.
 */
using System.Windows.Input;
using Clients.Reiss.Interfaces;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels;

public class MainViewModel : ReactiveObject
{
    private readonly ILogger _logger;
    private readonly IReissClient _reissClient;
    private readonly IReissManaged _reissManaged;

    public MainViewModel(ILogger logger, IReissClient reissClient, IReissManaged reissManaged)
    {
        _logger = logger;
        _reissClient = reissClient;
        _reissManaged = reissManaged;

        _runReissAppCommand = ReactiveCommand.Create(RunReissApp);
        _stopReissAppCommand = ReactiveCommand.Create(StopReissApp);
    }

    #region Команды

    private readonly ICommand _runReissAppCommand;
    public ICommand RunReissAppCommand => _runReissAppCommand;

    /// <summary>
    /// RunApp logs its own failures and records the Failed state, so nothing needs to be observed
    /// here.
    /// </summary>
    private void RunReissApp() => _reissManaged.RunApp().WithoutAwait();

    private readonly ICommand _stopReissAppCommand;
    public ICommand StopReissAppCommand => _stopReissAppCommand;

    private void StopReissApp() => _reissManaged.StopApp().WithoutAwait();

    #endregion
}
