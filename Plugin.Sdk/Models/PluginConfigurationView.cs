/*
 * Holds the bindable state of the configuration window. Each setter stores the value and raises
 * PropertyChanged with the property's name. Lock and Unlock switch IsLocked, and AppendError adds
 * to Errors. Close cancels Token, which the window watches to close itself.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Models;

/// <summary>
/// Состояние окна конфигурации плагина
/// </summary>
public class PluginConfigurationView : IPluginConfigurationView
{
    /// <summary>
    /// One source serves the object's whole life. After Close the token stays cancelled, so a
    /// closed instance cannot serve a new window.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private string _operationName = "";
    private string _configuration = "";
    private string _errors = "";
    private bool _configurationIsLoaded;
    private bool _isLocked;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string OperationName { get => _operationName; set => Set(ref _operationName, value); }

    public string Configuration { get => _configuration; set => Set(ref _configuration, value); }

    public bool ConfigurationIsLoaded { get => _configurationIsLoaded; set => Set(ref _configurationIsLoaded, value); }

    /// <summary>
    /// Окно заблокировано операцией
    /// </summary>
    public bool IsLocked { get => _isLocked; private set => Set(ref _isLocked, value); }

    /// <summary>
    /// Текст ошибок
    /// </summary>
    public string Errors { get => _errors; private set => Set(ref _errors, value); }

    public CancellationToken Token => _cts.Token;

    public void Lock(string operationName)
    {
        // OperationName is set first so the bound text is already current when the locked state
        // shows.
        OperationName = operationName;
        IsLocked = true;
    }

    public void Unlock() => IsLocked = false;

    public void Close() => _cts.Cancel();

    /// <summary>
    /// For example, "A" then "B" gives "A", a line break, "B", a line break.
    /// </summary>
    public void AppendError(string error) => Errors += error + Environment.NewLine;

    /// <summary>
    /// PropertyChanged is raised even when the value has not changed.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
