namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Обработчик событий плагина
/// </summary>
public interface IEventsHandler;
