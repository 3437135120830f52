namespace Plugin.Sdk.Wpf.Services;

/// <summary>
/// Выбор темы окон плагина
/// </summary>
public abstract class ResourceService
{
    protected abstract string DarkThemeUri { get; }
    protected abstract string LightThemeUri { get; }
    protected abstract bool IsDarkTheme { get; }

    /// <summary>
    /// Словарь выбранной темы
    /// </summary>
    public string ThemeUri { get; private set; } = "";

    /// <summary>
    /// Выбор темы
    /// </summary>
    protected void Load() => ThemeUri = IsDarkTheme ? DarkThemeUri : LightThemeUri;
}
