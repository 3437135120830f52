/*
 * Russian texts shown to the user while the terminal configuration is loaded, sent, saved and
 * registered with Reiss, plus the window title and the messages for each failure.
 */
namespace Clients.Reiss.Constans;

/// <summary>
/// Тексты интерфейса
/// </summary>
public static class GeneralConstants
{
    public const string TERMINAL_CONFIGURATION_LOADING = "Загрузка конфигурации кассы...";
    public const string TERMINAL_CONFIGURATION_LOADING_OPEN = "Открыта конфигурация Reiss";
    public const string TERMINAL_CONFIGURATION_SENDING = "Отправка конфигурации...";
    public const string TERMINAL_CONFIGURATION_UPDATING = "Сохранение конфигурации...";
    /// <summary>
    /// Texts up to here report steps of the configuration flow; the remaining ones report its
    /// result or its errors.
    /// </summary>
    public const string TERMINAL_CONFIGURATION_ERROR = "Не удалось получить конфигурацию";
    public const string TERMINAL_CONFIGURATION_COMPLETE = "Касса зарегистрирована, конфигурация сохранена";
    public const string TERMINAL_CONFIGURATION_TITLE = "Конфигурация кассы";
    public const string TERMINAL_REGISTRATION = "Регистрация кассы...";
    public const string TERMINAL_REGISTRATION_ERROR = "Ошибка регистрации кассы";
    public const string CONFIGURATION_INVALID = "Конфигурация кассы не принята Reiss";
}
