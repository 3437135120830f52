namespace Plugin.App.Models;

/// <summary>
/// Модель результата процесса.
/// </summary>
public class ProcessResult(int ExitCode)
{
    public bool Success => ExitCode == 0
                           ||
                           ExitCode == 3010;
}
