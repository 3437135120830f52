using System.IO;

namespace Plugin.App.Services;

/// <summary>
/// Общие пути плагина
/// </summary>
public static class GeneralConstantsService
{
    /// <summary>
    /// Файл установщика Reiss (UI) в каталоге данных плагина
    /// </summary>
    public static string InstallerPath(string directory) => Path.Combine(directory, "ReissSetup.exe");
}
