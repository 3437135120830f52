// Stand-in for the POS host's data types (not served): only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Data.Common
{
    public interface IRestaurant
    {
        string Name { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        IReadOnlyList<IOrderProductItem> Items { get; }
        IReadOnlyList<IPaymentItem> PaymentItems { get; }
    }

    public interface IOrderProductItem
    {
        string Name { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
    }

    public interface IPaymentItem;
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen;

    public interface IOrderEditScreen : IScreen
    {
        IOrder Order { get; }
    }

    public interface IOrderPayScreen : IScreen
    {
        IOrder Order { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager;
}
