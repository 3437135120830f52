namespace Plugin.App.Models;

/// <summary>
/// Модель результата процесса.
/// </summary>
public class ProcessResult(int exitCode)
{
    /// <summary>
    /// Exit codes 0 and 3010 both count as success; any other code is failure.
    /// </summary>
    public bool Success => exitCode == 0
                           ||
                           exitCode == 3010;
}
