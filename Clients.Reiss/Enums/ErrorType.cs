namespace Clients.Reiss.Enums;

/// <summary>
/// Тип ошибки сервиса Reiss
/// </summary>
public enum ErrorType
{
    /// <summary>
    /// Касса не зарегистрирована (409)
    /// </summary>
    Conflict,

    /// <summary>
    /// Нет доступа (401)
    /// </summary>
    Unauthorized,

    /// <summary>
    /// Иной отказ сервиса
    /// </summary>
    Failed
}
