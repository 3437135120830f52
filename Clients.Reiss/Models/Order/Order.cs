using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace Clients.Reiss.Models.Order;

/// <summary>
/// Заказ, показываемый в Reiss (UI)
/// </summary>
public class Order
{
    /// <summary>
    /// Состояние заказа
    /// </summary>
    public string Status { get; set; } = "";

    /// <summary>
    /// Блюда заказа
    /// </summary>
    public List<Dish> Items { get; set; } = [];

    /// <summary>
    /// Рекомендованные блюда
    /// </summary>
    public List<Dish> RecommendedDishCampaign { get; set; } = [];

    public Order()
    {
    }

    /// <summary>
    /// Заказ из заказа кассы
    /// </summary>
    public Order(IOrder order, string status)
    {
        Status = status;
        Items = order.Items.Select(i => new Dish { Name = i.Name, Amount = i.Amount, Sum = i.ResultSum }).ToList();
    }
}

/// <summary>
/// Блюдо заказа
/// </summary>
public class Dish
{
    public string Name { get; set; } = "";
    public decimal Amount { get; set; }
    public decimal Sum { get; set; }
}
