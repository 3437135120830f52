namespace Clients.Reiss.Models;

/// <summary>
/// Конфигурация кассы в сервисе Reiss
/// </summary>
public class ReissTerminalConfiguration
{
    public string IikoRestaurantName { get; set; } = "";
    public string Name { get; set; } = "";
    public string IikoTerminalId { get; set; } = "";
    public string OfficeId { get; set; } = "";
}
