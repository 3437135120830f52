namespace Clients.Reiss.Models;

/// <summary>
/// Конфигурация плагина
/// </summary>
public class ReissConfiguration
{
    /// <summary>
    /// Подключение к сервису Reiss
    /// </summary>
    public ReissServiceConfiguration Reiss { get; set; } = new();
}

/// <summary>
/// Подключение к сервису Reiss
/// </summary>
public class ReissServiceConfiguration
{
    /// <summary>
    /// Адрес сервиса Reiss
    /// </summary>
    public string Url { get; set; } = "http://localhost:5080/";

    /// <summary>
    /// Токен доступа к сервису
    /// </summary>
    public string Token { get; set; } = "";

    /// <summary>
    /// Конфигурация кассы
    /// </summary>
    public ReissTerminalConfiguration? Terminal { get; set; }
}
