/*
 * Static helpers for finding, starting and ending external processes. CreateProcess starts either
 * a visible shell-executed process or a background one. A background process has its output and
 * error lines logged, and its exit is either logged or reported to a TaskCompletionSource as a
 * ProcessResult. Kill detaches the same log handlers, ends the process if it is still running,
 * waits up to five seconds and disposes the instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.App.Extensions;
using Plugin.App.Models;
using Serilog;
using static System.String;

namespace Plugin.App.Helpers;

/// <summary>
/// Помощник работы с процессами
/// </summary>
public static class ProcessHelper
{
    /// <summary>
    /// Проверка файла.
    /// </summary>
    /// <param name="path">Путь к файлу</param>
    public static bool ExistsFile(string path)
    {
        return File.Exists(path); 
    }
    
    /// <summary>
    /// Получение запущенного процесса по названию.
    /// </summary>
    /// <param name="processName">Название процесса</param>
    /// <param name="isWindow">Процесс наличием активного окна видимости</param>
    public static Process? GetProcess(string processName, bool isWindow = false)
    {
        // Matching is a case-insensitive substring test, so every process whose name contains the
        // text matches, and the first one in enumeration order is taken.
        var processes = Process
            .GetProcesses()
            .Where(p => p.ProcessName.ToLower().Contains(processName.ToLower()));

        if (!isWindow)
        {
            return processes.FirstOrDefault();
        }

        // With isWindow set, only processes with a non-blank main window title count; reading the
        // title can throw, and such processes are skipped.
        return processes.FirstOrDefault(p =>
        {
            try
            {
                return !IsNullOrWhiteSpace(p.MainWindowTitle);
            }
            catch
            {
                return false;
            }
        });
    }
    
    /// <summary>
    /// Создание процесса.
    /// </summary>
    /// <param name="path">Путь к запускаемому файлу</param>
    /// <param name="requireAdmin">Запустить с повышением прав</param>
    /// <param name="isBackground">Запустить фоновый режим</param>
    /// <param name="taskCompletionSource">Результат процесса</param>
    public static Process CreateProcess(string path, bool requireAdmin, bool isBackground, TaskCompletionSource<ProcessResult>? taskCompletionSource = null)
    { 
        // Background mode turns shell execution off, which stream redirection requires; foreground
        // mode goes through the shell.
        var startInfo = new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = !isBackground,
            Verb = requireAdmin ? "runas" : null,
            CreateNoWindow = false
        };

        if (requireAdmin)
        {
            // Elevation through the runas verb works only via the shell, so asking for admin
            // rights together with background mode throws before anything starts.
            if (!startInfo.UseShellExecute)
            {
                throw new InvalidOperationException("Admin requires UseShellExecute = true");
            }

            startInfo.Verb = "runas";
        }

        if (isBackground)
        {
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
        }
        
        // EnableRaisingEvents must be true for the Exited handlers below to fire at all.
        var process = new Process
        {
            StartInfo = startInfo,
            EnableRaisingEvents = true
        };

        if (isBackground)
        {
            process.OutputDataReceived += OnOutputDataReceived!;
            process.ErrorDataReceived += OnErrorDataReceived!;
            
            // With a completion source, the exit code is delivered to it instead of being logged
            // by OnExited.
            if (taskCompletionSource != null)
            {
                process.OnExitedTaskCompletionSource(taskCompletionSource);                
            }
            else
            {
                process.Exited += OnExited!;
            }
        }

        process.Start();

        if (isBackground)
        {
            // Asynchronous line reading can begin only after Start, and only on streams that were
            // redirected.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        return process;
    }

    /// <summary>
    /// Финализация и уннищтожения процесса.
    /// </summary>
    /// <param name="process">Финализируемый процесс</param>
    public static bool Kill(Process? process)
    {
        // A null process is treated as already gone, so the call reports success.
        if (process == null)
        {
            return true;
        }

        try
        {
            // Removing handlers that were never added has no effect, so this works for processes
            // from GetProcess as well as from CreateProcess.
            process.OutputDataReceived -= OnOutputDataReceived;
            process.ErrorDataReceived -= OnErrorDataReceived;
            process.Exited -= OnExited;

            if (!process.HasExited)
            {
                try
                {
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                    // process already exited
                }
            }

            // Returns whether the process ended within five seconds; finally disposes it in every
            // case, so callers must not use the instance afterwards.
            return process.WaitForExit((int)5.ToSeconds().TotalMilliseconds);
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
        }
        finally
        {
            process?.Dispose();
        }

        // Reached only after an exception has been logged.
        return false;
    }

    /// <summary>
    /// Прослушивание процесса. Стандартный вывод.
    /// </summary>
    private static void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        Log.Information("[{method}] {@e}", nameof(OnOutputDataReceived), e.Data);
    }

    /// <summary>
    /// Прослушивание процесса. Вывод ошибок
    /// </summary>
    private static void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        Log.Information("[{method}] {@e}", nameof(OnErrorDataReceived), e.Data);
    }

    private static void OnExited(object sender, EventArgs e)
    {
        Log.Information("Reiss process exited");
        
        if (sender is Process process)
        {
            Log.Information("[{method}] Reiss process {id} exited", nameof(OnExited), process.Id);
        }
    }

    /// <summary>
    /// Задача, наследуюшая текущий процесс, для ожидания результата запуска.
    /// </summary>
    /// <param name="process">Процесс</param>
    /// <param name="tcs">Задача</param>
    private static void OnExitedTaskCompletionSource(this Process process, TaskCompletionSource<ProcessResult>? tcs)
    {
        if (tcs != null)
        {
            process.Exited += (_, _) =>
            {
                // The exit code read in the Exited handler decides success through ProcessResult;
                // TrySetResult ignores a second completion.
                tcs.TrySetResult(new ProcessResult(process.ExitCode));
            };
        }
    }
}
