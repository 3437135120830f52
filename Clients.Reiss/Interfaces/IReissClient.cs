using System;
using System.Threading;
using System.Threading.Tasks;
using Clients.Reiss.Models;
using Clients.Reiss.Models.Order;

namespace Clients.Reiss.Interfaces;

/// <summary>
/// Клиент сервиса Reiss
/// </summary>
public interface IReissClient
{
    /// <summary>
    /// Проверка, что сервис отвечает
    /// </summary>
    Task<bool> HealthCheck();

    /// <summary>
    /// Регистрация кассы в сервисе
    /// </summary>
    void Registration();

    /// <summary>
    /// Показ заказа в Reiss (UI)
    /// </summary>
    void ShowOrder(Order order);

    /// <summary>
    /// Скрытие заказа в Reiss (UI)
    /// </summary>
    void UnShowOrder();

    /// <summary>
    /// Скачивание установщика Reiss (UI) в файл; timeout в минутах, progress в процентах
    /// </summary>
    Task<bool> DownloadClient(string path, int timeout, IProgress<double> progress, CancellationToken token);

    /// <summary>
    /// Уведомление об изменении конфигурации кассы
    /// </summary>
    void NotifyTerminalConfigurationChanged(ReissTerminalConfiguration terminal, string token);

    /// <summary>
    /// Регистрация новой кассы
    /// </summary>
    Task<ReissTerminalConfiguration> PostTerminalRegistration(ReissTerminalConfiguration terminal, CancellationToken token = default);
}
