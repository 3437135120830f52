// Stand-in for the POS host's own side: the plain objects that the example and the tests hand to the plug-in.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host;

public class Restaurant(string name) : IRestaurant
{
    public string Name { get; } = name;
}

public class Terminal(Guid id, string name) : ITerminal
{
    public Guid Id { get; } = id;
    public string Name { get; } = name;
}

public class ProductItem(string name, decimal amount, decimal resultSum) : IOrderProductItem
{
    public string Name { get; } = name;
    public decimal Amount { get; } = amount;
    public decimal ResultSum { get; } = resultSum;
}

public class PaymentItem : IPaymentItem;

public class Order(Guid id) : IOrder
{
    public Guid Id { get; } = id;
    public List<IOrderProductItem> Items { get; } = [];
    public List<IPaymentItem> PaymentItems { get; } = [];
    IReadOnlyList<IOrderProductItem> IOrder.Items => Items;
    IReadOnlyList<IPaymentItem> IOrder.PaymentItems => PaymentItems;
}

public class Screen : IScreen;

public class OrderEditScreen(IOrder order) : IOrderEditScreen
{
    public IOrder Order { get; } = order;
}

public class OrderPayScreen(IOrder order) : IOrderPayScreen
{
    public IOrder Order { get; } = order;
}

public class ViewManager : IViewManager;

public class NotificationService : INotificationService
{
    public Subject<IScreen> Screens { get; } = new();
    public IObservable<IScreen> ScreenChanged => Screens;
}

public class IntegrationService(string directory) : IPluginIntegrationService
{
    public string GetDataStorageDirectoryPath() => directory;
}

public class OperationService(IRestaurant restaurant, ITerminal terminal) : IOperationService
{
    public Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>> Buttons { get; } = [];
    public List<string> Messages { get; } = [];

    public IRestaurant GetHostRestaurant() => restaurant;
    public ITerminal GetHostTerminal() => terminal;

    public void AddNotificationMessage(string message, string source, TimeSpan displayDuration)
    {
        Messages.Add(message);
        Console.WriteLine($"[{source}] {message}");
    }

    public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
    {
        Buttons.Add(caption, callback);
        return Disposable.Create(() => Buttons.Remove(caption));
    }
}
