namespace Plugin.App.Enums;

/// <summary>
/// Состояние приложения Reiss (UI)
/// </summary>
public enum ReissAppState
{
    Stopped,
    Starting,
    Running,
    Stopping,
    Failed
}
