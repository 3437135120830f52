using System;

namespace Clients.Reiss.Helpers;

/// <summary>
/// Заказ, открытый в Reiss (UI)
/// </summary>
public class ReissOrderHandler
{
    public Guid OrderId { get; set; }
    public Models.Order.Order Order { get; set; } = new();
}
