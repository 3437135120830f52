using System.Threading.Tasks;
using Clients.Reiss.Models.Order;
using Plugin.App.Enums;
using Plugin.App.EventHandlers;
using Serilog;

namespace Plugin.App.Interfaces;

/// <summary>
/// In ReissManaged, a successful RunApp and a StopApp that passes its state check publish the run
/// state on RxHandlers.RunReissApp.
/// </summary>
public interface IReissManaged
{
    /// <summary>
    /// Метод запускает программу Reiss (UI) и ожидает, пока она не начнет отвечать
    /// </summary>
    Task RunApp();
    
    
    /// <summary>
    /// Закрытие программы Reiss (UI)
    /// </summary>
    Task StopApp();

    /// <summary>
    /// Запуск приложения мониторинга (вачдог) состояния Reiss (UI)
    /// </summary>
    void StartWatchdog();
    
    /// <summary>
    /// Остановка приложения мониторинга Reiss (UI)
    /// </summary>
    Task StopWatchdog();
}
