/*
 * Builds a ReissTerminalConfiguration for the host terminal from the front API's restaurant and
 * terminal data, and fills in a fixed office id.
 */
using Clients.Reiss.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;

namespace Plugin.App.Extensions;

public static class OperationServiceExtension
{
    /// <summary>
    /// Получение конфигурации кассы.
    /// </summary>
    public static ReissTerminalConfiguration GetTerminalConfiguration(this IOperationService operationService)
    {
        // A null receiver is accepted, because extension methods can be called on null; the plugin
        // context's global operation service is used instead.
        operationService ??= PluginContext.Operations;
        var restaurant = operationService.GetHostRestaurant();
        var terminal = operationService.GetHostTerminal();
        
        return new ReissTerminalConfiguration
        {
            IikoRestaurantName = restaurant.Name,
            Name = terminal.Name,
            IikoTerminalId = terminal.Id.ToString(),
            OfficeId = "Braleria_Cashdesks"
        };
    }
}
