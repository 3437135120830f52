using System;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Сообщения пользователю
/// </summary>
public interface IMessageService
{
    /// <summary>
    /// Вопрос да/нет; onYes вызывается при ответе «да»
    /// </summary>
    void ShowYesNo(string message, Action onYes);

    /// <summary>
    /// Предупреждение
    /// </summary>
    void ShowWarning(string message, string title);

    /// <summary>
    /// Ошибка
    /// </summary>
    void ShowError(string message);

    /// <summary>
    /// Информация; onClose вызывается после закрытия
    /// </summary>
    void ShowInformation(string message, string title, Action onClose);

    /// <summary>
    /// Ошибка поверх всех окон
    /// </summary>
    void ShowErrorTransparency(string message, string title);
}
