using System;
using System.Linq;
using Clients.Reiss.Models.Order;
using ClientOrder = Clients.Reiss.Models.Order.Order;
using RestoOrder = Resto.Front.Api.Data.Orders.IOrder;

namespace Plugin.App.Helpers;

/// <summary>
/// Конвертер объекта заказа из iiko.
/// </summary>
public static class OrderIikoConverter
{
    /// <summary>
    /// The status comes from payments alone: any payment item makes the order Pay, otherwise it is
    /// Order.
    /// </summary>
    public static ClientOrder Convert(this RestoOrder restoOrder) => new(restoOrder, restoOrder.PaymentItems.Any() ? OrderStatus.Pay : OrderStatus.Order);
}

/// <summary>
/// Типы состояния заказа
/// </summary>
public static class OrderStatus
{
    // На кассе состояние заказа изначально пустой.
    public const string Empty = "";

    /// <summary>
    /// Заказ
    /// </summary>
    public const string Order = "Order";

    /// <summary>
    /// Оплата
    /// </summary>
    public const string Pay = "Pay";

    /// <summary>
    /// Закрыт
    /// </summary>
    public const string Close = "Close";
}
