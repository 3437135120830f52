using System.ComponentModel;
using System.Threading;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Состояние окна конфигурации плагина
/// </summary>
public interface IPluginConfigurationView : INotifyPropertyChanged
{
    /// <summary>
    /// Текущая операция
    /// </summary>
    string OperationName { get; set; }

    /// <summary>
    /// Конфигурация для показа
    /// </summary>
    string Configuration { get; set; }

    /// <summary>
    /// Окно загружено
    /// </summary>
    bool ConfigurationIsLoaded { get; set; }

    /// <summary>
    /// Отменяется при закрытии окна
    /// </summary>
    CancellationToken Token { get; }

    /// <summary>
    /// Блокировка окна на время операции
    /// </summary>
    void Lock(string operationName);

    /// <summary>
    /// Снятие блокировки
    /// </summary>
    void Unlock();

    /// <summary>
    /// Закрытие окна
    /// </summary>
    void Close();

    /// <summary>
    /// Добавление строки ошибки
    /// </summary>
    void AppendError(string error);
}
