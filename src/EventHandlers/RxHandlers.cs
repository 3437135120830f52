using System.Reactive.Subjects;

namespace Plugin.App.EventHandlers;

/// <summary>
/// События плагина
/// </summary>
public static class RxHandlers
{
    /// <summary>
    /// Reiss (UI) запущен (true) или остановлен (false)
    /// </summary>
    public static ISubject<bool> RunReissApp { get; } = new Subject<bool>();
}
