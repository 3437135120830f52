/*
 * Manages the external UI process through _state, whose values are Stopped, Starting, Running,
 * Stopping and Failed. RunApp installs the program if its executable is missing, attaches to or
 * starts the process, polls the client's health check and then publishes true on
 * RxHandlers.RunReissApp. StopApp cancels a pending start, kills the process and publishes false.
 * A watchdog loop checks the process and health every minute and restarts it via StopApp and
 * RunApp, at most once per 30 seconds and one restart at a time. The semaphore guards only the
 * state checks and transitions; the long work runs outside it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Clients.Reiss.Interfaces;
using Plugin.App.Enums;
using Plugin.App.EventHandlers;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Services;

/// <summary>
/// Сервис, реализующий высокоуровневое взаимодействие App и процесса Reiss(UI), в том числе:
/// - Управление процессами Reiss (UI),
/// - Установка процесса "UI" (при необходимости),
/// - Запуск и перезапуск процесса Reiss,
/// - Мониторинг и контроль "зависших" процессов
/// </summary>
public class ReissManaged : IReissManaged
{
    private readonly ILogger _logger;
    private readonly IReissClient _reissClient;
    private readonly IPluginIntegrationService _integrationService;

    /// <summary>
    /// Process adopted or started by the latest StartProcess; the next StartProcess or StopApp
    /// kills it.
    /// </summary>
    private Process? _process;

    /// <summary>
    /// One-at-a-time async lock around the state transitions in RunApp and StopApp.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);

    private ReissAppState _state = ReissAppState.Stopped;

    /// <summary>
    /// Cancelled by StopApp so that an ongoing RunApp abandons installing, starting or waiting for
    /// health.
    /// </summary>
    private CancellationTokenSource? _runCts;
    private CancellationTokenSource? _watchdogCts;
    private Task? _watchdogTask;

    /// <summary>
    /// Holds 0 or 1 and is swapped atomically by TryRestart, so overlapping watchdog checks cannot
    /// run two restarts.
    /// </summary>
    private int _restartInProgress = 0;
    /// <summary>
    /// Starts at MinValue so the first restart is never throttled.
    /// </summary>
    private DateTime _lastRestart = DateTime.MinValue;

    private TimeSpan _watchdogDelay = 60.ToSeconds();

    private string InstallerPath => GeneralConstantsService.InstallerPath(_integrationService.GetDataStorageDirectoryPath());

    // ---------------------------------------------------
    // Public
    // ---------------------------------------------------
    public ReissManaged(ILogger logger, IReissClient reissClient, IPluginIntegrationService integrationService)
    {
        _logger = logger;
        _reissClient = reissClient;
        _integrationService = integrationService;
    }

    // ---------------------------------------------------
    // Lifecycle
    // ---------------------------------------------------
    public async Task RunApp()
    {
        await _lock.WaitAsync();

        try
        {
            // A second call while running or starting returns at once, without waiting for the
            // first call to finish.
            if (_state is ReissAppState.Running or ReissAppState.Starting)
            {
                _logger.Information("[{method}] Reiss already running or starting", nameof(RunApp));
                return;
            }

            _state = ReissAppState.Starting;

            // Created under the lock so that StopApp, which takes the same lock, sees this source
            // and can cancel it.
            _runCts = new CancellationTokenSource();
        }
        finally
        {
            _lock.Release();
        }

        try
        {
            // Steps run in order: install if needed, obtain a process, then wait for health. Any
            // failure or cancellation ends up in the catch.
            await EnsureInstalled(_runCts.Token);

            await StartProcess(_runCts.Token);

            await WaitUntilHealthy(_runCts.Token);

            // Covers a StopApp that arrived after the last awaited step, so a cancelled start is
            // never marked Running.
            _runCts.Token.ThrowIfCancellationRequested();

            SetState(ReissAppState.Running);

            // OrderHandler reacts to this value by starting its pipe server and registering the
            // client.
            RxHandlers.RunReissApp.OnNext(true);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "RunApp failed");

            // Запуск, отменённый StopApp, остаётся в состоянии Stopped
            if (!_runCts.IsCancellationRequested)
            {
                // Failed still lets RunApp retry, and the watchdog still attempts a restart,
                // because those paths skip only Running/Starting or Stopped/Stopping.
                SetState(ReissAppState.Failed);
            }
        }
    }

    /// <summary>
    /// Проверка, что программа установлена. Если нет - скачиваем и устанавливаем
    /// </summary>
    private async Task EnsureInstalled(CancellationToken token)
    {
        // Only the presence of the executable is checked; if it exists, download and install are
        // skipped entirely.
        if (ProcessHelper.ExistsFile(@"C:\Reiss Kiosk\Reiss Kiosk.exe"))
        {
            return;
        }

        // Download
        var downloaded = await DownloadApp(token);
        if (!downloaded)
        {
            throw new InvalidOperationException("Download failed");
        }

        //install
        var installed = await RunInstallerAsync(InstallerPath, requireAdmin: false);
        // The installer's exit code, turned into ProcessResult.Success, decides this result.
        if (!installed)
        {
            throw new InvalidOperationException("Install failed");
        }
    }

    /// <summary>
    /// Запуск процесса Reiss.
    /// Если процесс запущен, то происходит поиск запущенного процесса
    /// </summary>
    private Task StartProcess(CancellationToken token)
    {
        // Kill returns at once for null; otherwise it ends and disposes the previous process
        // before searching again.
        ProcessHelper.Kill(_process);

        // A running instance with a visible window is adopted; otherwise the executable is started
        // in background mode with its output logged.
        _process = ProcessHelper.GetProcess(@"Reiss Kiosk", true) ??
                   ProcessHelper.CreateProcess(@"C:\Reiss Kiosk\Reiss Kiosk.exe", false, true);

        if (_process == null)
        {
            throw new InvalidOperationException("Process start failed");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Проверка, что процесс Reiss (UI) запущен и отвечает.
    /// </summary>
    private async Task WaitUntilHealthy(CancellationToken token)
    {
        // Polling stops after three minutes or when StopApp cancels the run; with a five-second
        // pause between checks, that allows roughly 36 attempts.
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromMinutes(3));
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token);

        while (!linked.Token.IsCancellationRequested)
        {
            try
            {
                var healthy = await _reissClient.HealthCheck();

                if (healthy)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "HealthCheck failed");
            }

            _logger.Information("Waiting for Reiss app...");

            // If the linked token fires during this delay, Task.Delay throws
            // OperationCanceledException instead of reaching the TimeoutException below.
            await Task.Delay(TimeSpan.FromSeconds(5), linked.Token);
        }

        // Reached only when cancellation is noticed at the loop condition.
        throw new TimeoutException("Reiss app did not become healthy");
    }

    /// <summary>
    /// Обновление текущего состояния приложения Reiss.
    /// </summary>
    private void SetState(ReissAppState newState)
    {
        _state = newState;
        _logger.Information("[{method}] Reiss state changed to {state}", nameof(SetState), newState);
    }

    // ---------------------------------------------------
    // WATCHDOG
    // ---------------------------------------------------
    public void StartWatchdog()
    {
        _watchdogCts = new CancellationTokenSource();

        // The loop runs on the thread pool; StopWatchdog cancels it and awaits the stored task.
        _watchdogTask = Task.Run(() => WatchdogLoop(_watchdogCts.Token));
    }

    public async Task StopWatchdog()
    {
        if (_watchdogCts == null)
        {
            return;
        }

        try
        {
            _watchdogCts.Cancel();

            if (_watchdogTask != null)
            {
                // The cancelled loop ends with OperationCanceledException thrown by its delay, and
                // that exception is swallowed here.
                await _watchdogTask;
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Watchdog stop failed");
        }
        finally
        {
            _watchdogCts.Dispose();
            _watchdogCts = null;
            _watchdogTask = null;
        }
    }

    /// <summary>
    /// Watchdog - механизм который проверяет работу приложения, если приложение не работает - перезапускает приложение Reiss (UI)
    /// </summary>
    private async Task WatchdogLoop(CancellationToken token)
    {
        // Each pass checks and then waits _watchdogDelay, which is 60 seconds; cancelling that
        // wait throws out of the loop and ends it.
        while (!token.IsCancellationRequested)
        {
            try
            {
                _logger.Information("[{method}] Reiss watchdog started}]", nameof(WatchdogLoop));

                // Any exception other than cancellation is logged, and the loop continues to the
                // next pass.
                await CheckAndRecover(token);
            }
            catch (OperationCanceledException)
            {
                _logger.Information("Watchdog stopped");
            }
            catch (Exception ex)
            {
                _logger.WithoutSentry().Error(ex, "[{method}] Watchdog iteration failed", nameof(WatchdogLoop));
            }

            await Task.Delay(_watchdogDelay, token);
        }
    }

    /// <summary>
    /// Метод проверки состяния приложения.
    /// </summary>
    private async Task CheckAndRecover(CancellationToken token)
    {
        // Stopped or Stopping means no restart is wanted.
        if (_state is ReissAppState.Stopped or ReissAppState.Stopping)
        {
            return;
        }

        // Searches by name instead of using _process, so an instance started outside this class
        // also counts as running.
        var process = ProcessHelper.GetProcess(@"Reiss Kiosk", true);
        if (process == null || process.HasExited)
        {
            _logger.WithoutSentry().Warning("[{method}] Reiss process not running", nameof(CheckAndRecover));
            await TryRestart(token);
            return;
        }

        try
        {
            var healthy = await _reissClient.HealthCheck();

            if (!healthy)
            {
                _logger.WithoutSentry().Warning("[{method}] Reiss healthcheck failed", nameof(CheckAndRecover));
                await TryRestart(token);
            }
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "[{method}] HealthCheck exception", nameof(CheckAndRecover));
            await TryRestart(token);
        }
    }

    /// <summary>
    /// Перезапуск Reiss (UI)
    /// </summary>
    private async Task TryRestart(CancellationToken token)
    {
        // A start already under way has its own health wait, so no restart is needed.
        if (_state == ReissAppState.Starting)
        {
            return;
        }

        // throttle restart
        if (DateTime.UtcNow - _lastRestart < TimeSpan.FromSeconds(30))
        {
            _logger.Warning("[{method}] Restart throttled", nameof(TryRestart));
            return;
        }

        // Set before the in-progress check, so even a skipped attempt restarts the 30-second
        // window.
        _lastRestart = DateTime.UtcNow;

        // Atomically changes the flag from 0 to 1; a nonzero return means another restart already
        // holds it.
        if (Interlocked.CompareExchange(
            ref _restartInProgress,
            1,
            0) != 0)
        {
            _logger.Information("[{method}] Restart already in progress", nameof(TryRestart));
            return;
        }

        try
        {
            _logger.Warning("[{method}] Restarting Reiss process...", nameof(TryRestart));

            // StopApp publishes false before RunApp starts over, so OrderHandler stops its pipe
            // server and later starts it again.
            await StopApp();

            // If the watchdog token is cancelled during this pause, RunApp is skipped, and finally
            // still resets the flag.
            await Task.Delay(2000, token);

            // RunApp handles its own failures, so a failed start shows as the Failed state and is
            // retried on a later pass once the throttle allows it.
            await RunApp();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "[{method}] Restart failed", nameof(TryRestart));
        }
        finally
        {
            Interlocked.Exchange(
                ref _restartInProgress,
                0);
        }
    }

    /// <summary>
    /// Остановка, очистка, уничтожение процесса Reiss (UI)
    /// </summary>
    public async Task StopApp()
    {
        await _lock.WaitAsync();

        try
        {
            if (_state is ReissAppState.Stopped or ReissAppState.Stopping)
            {
                return;
            }

            _state = ReissAppState.Stopping;

            // Cancelling while holding the lock reaches the token that the running RunApp is
            // using.
            _runCts?.Cancel();
        }
        finally
        {
            _lock.Release();
        }

        try
        {
            // A process that has already exited is not killed; Kill also disposes the instance it
            // ends.
            if (_process is { HasExited: false })
            {
                ProcessHelper.Kill(_process);

                _process?.Dispose();
            }

            SetState(ReissAppState.Stopped);

            // Subscribers such as OrderHandler stop their per-run work when they receive this
            // value.
            RxHandlers.RunReissApp.OnNext(false);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "StopApp failed");
            SetState(ReissAppState.Failed);
        }
    }

    // ---------------------------------------------------
    // Installation
    // ---------------------------------------------------
    /// <summary>
    /// Скачивает установщик Reiss (UI)
    /// </summary> 
    private async Task<bool> DownloadApp(CancellationToken token = default)
    {
        try
        {
            _logger.Information("[{method}] Downloading reiss application", nameof(DownloadApp));
            // Download progress is logged by ProgressHandle; any exception becomes false, which
            // EnsureInstalled turns into an InvalidOperationException.
            return await _reissClient.DownloadClient(InstallerPath, 10, new Progress<double>(ProgressHandle), token);
        }
        catch (Exception e)
        {
            _logger.WithoutSentry()?.Error(e, "[{method}] Downloading reiss application failed", nameof(DownloadApp));
            return false;
        }
    }

    /// <summary>
    /// Обработка прогресса скачивания приложения Reiss (UI)
    /// </summary> 
    private void ProgressHandle(double value) =>
        _logger.Information("[{method}] Download percent: {value}%", nameof(DownloadApp), value);

    /// <summary>
    /// Установка Reiss (UI)
    /// </summary>
    private async Task<bool> RunInstallerAsync(string path, bool requireAdmin)
    {
        _logger.Information("[{method}] Run installed reiss application", nameof(RunInstallerAsync));
        var tcs = new TaskCompletionSource<ProcessResult>();
        // Starting in background mode with the completion source makes the await below finish when
        // the installer exits.
        var process = ProcessHelper.CreateProcess(path, requireAdmin, true, tcs);
        // There is no timeout: the call waits for as long as the installer runs.
        var result = await tcs.Task;
        _logger.Information("[{method}] Install new reiss instants is {result}", nameof(RunInstallerAsync), result.Success);
        process.Dispose();
        return result.Success;
    }
}
