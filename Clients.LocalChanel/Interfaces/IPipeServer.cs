using System;
using System.Threading;
using System.Threading.Tasks;

namespace Clients.LocalChanel.Interfaces;

/// <summary>
/// Сервер локального канала, через который Reiss (UI) передаёт сообщения
/// </summary>
public interface IPipeServer
{
    /// <summary>
    /// Запуск сервера; каждая строка клиента — одно сообщение T в JSON, переданное в callback
    /// </summary>
    Task StartServer<T>(Action<T> callback, CancellationToken token = default);

    /// <summary>
    /// Остановка сервера
    /// </summary>
    void StopServer();
}
