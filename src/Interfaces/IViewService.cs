using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces;

/// <summary>
/// Сервис управления View
/// </summary>
public interface IViewService
{
    /// <summary>
    /// Открытие View конфигурации
    /// </summary>
    void ShowReissConfiguration(IViewManager viewManager);
}
