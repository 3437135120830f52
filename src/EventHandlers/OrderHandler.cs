/*
 * Bridges order messages from a pipe server to the IReissClient display. While the external UI
 * process runs, each ReissOrderHandler that arrives through the pipe callback is pushed into a
 * subject. It is then filtered against the order on the current cashier screen, given a status
 * taken from that screen, and shown or hidden. Run state arrives on RxHandlers.RunReissApp: true
 * starts the pipe server, registers the client and adds the order and screen subscriptions to
 * _runSubscriptions; false stops the server and clears them. Configuration changes rebuild the
 * client in a fresh child lifetime scope, and screen changes update the CurrentScreenData that the
 * order filter reads.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Autofac;
using Clients.LocalChanel.Interfaces;
using Clients.Reiss.Helpers;
using Clients.Reiss.Interfaces;
using Clients.Reiss.Models;
using Clients.Reiss.Models.Order;
using Plugin.App.Helpers;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Screens;
using Serilog;
using IScreen = Resto.Front.Api.Data.Screens.IScreen;


namespace Plugin.App.EventHandlers;

/// <summary>
/// Основной обработчик Braleria.Reiss
/// </summary>
[Precreation]
public class OrderHandler : IEventsHandler, IDisposable
{
    /// <summary>
    /// Lives for the whole handler and holds the configuration and run-state subscriptions; it is
    /// disposed only in Dispose.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];
    /// <summary>
    /// Holds the subscriptions made for one run of the UI; they are cleared on stop so the next
    /// start does not stack a second set of handlers.
    /// </summary>
    private readonly CompositeDisposable _runSubscriptions = [];
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Carries orders from the pipe callback into the filtering pipeline built in
    /// SubscribeToOrderEvents.
    /// </summary>
    private readonly ISubject<ReissOrderHandler> _orderSubject = new Subject<ReissOrderHandler>();
    private readonly INotificationService _notificationService;
    private readonly IPipeServer _pipeServer;
    private readonly ILifetimeScope _lifetimeScope;
    private readonly ILogger _logger;
    private readonly CurrentScreenData _currentScreen;
    /// <summary>
    /// Replaced on every configuration change, so callers use ?. or ! and always reach the most
    /// recently resolved client.
    /// </summary>
    private IReissClient? _reissClient;
    /// <summary>
    /// Child scope that owns the current client; the previous scope is disposed before a new one is
    /// begun.
    /// </summary>
    private ILifetimeScope? _clientScope;
    /// <summary>
    /// Last run state applied, so repeated true or repeated false notifications are ignored.
    /// </summary>
    private bool _isStart;

    public OrderHandler(INotificationService notificationService, ILogger logger, IReissClient reissClient, RemoteConfigurationService<ReissConfiguration> configurationService, ILifetimeScope lifetimeScope, IPipeServer pipeServer)
    {
        _notificationService = notificationService;
        _reissClient = reissClient;
        _logger = logger;
        _lifetimeScope = lifetimeScope;
        _pipeServer = pipeServer;
        _currentScreen = new CurrentScreenData();

        // Only configuration and run-state subscriptions are made here; order and screen
        // subscriptions wait until the UI reports it is running.
        SubscribeToConfigurationChange(configurationService);
        SubscribeToAppRunEvents();
    }

    /// <summary>
    /// Подписка на события изменения состояния заказа.
    /// </summary>
    private void SubscribeToOrderEvents()
    {
        // Only messages for the order open on the current screen pass. When no order screen is
        // open, OrderId is null and the comparison uses Guid.Empty, so only a message whose
        // OrderId is also Guid.Empty would pass.
        _orderSubject
            .WhereNotNull()
            .Where(q => q.OrderId.Equals(_currentScreen?.OrderId ?? Guid.Empty))
            .Subscribe(OrderEventHandle)
            .DisposeWith(_runSubscriptions);
    }

    /// <summary>
    /// Обработчик событий заказа.
    /// </summary>
    /// <param name="order">Обработчик заказа</param>
    private void OrderEventHandle(ReissOrderHandler order)
    {
        // The status comes from the cashier's screen, not from the message: the pay screen gives
        // Pay, while the edit screen and any other screen give Order.
        order.Order.Status =
            _currentScreen.CurrentScreen switch
            {
                IOrderEditScreen => OrderStatus.Order,
                IOrderPayScreen => OrderStatus.Pay,
                _ => OrderStatus.Order
            };

        // An order with neither items nor recommended campaign dishes is hidden rather than shown
        // empty.
        if (order.Order.Items.Any() || 
            order.Order.RecommendedDishCampaign.Any())
        {
            _reissClient?.ShowOrder(order.Order);
        }
        else
        {
            _reissClient?.UnShowOrder();
        }
    }
    /// <summary>
    /// Подписка на события изменения конфигурации плагина.
    /// </summary>
    /// <param name="configurationService">Сервис конфигуации</param>
    private void SubscribeToConfigurationChange(RemoteConfigurationService<ReissConfiguration> configurationService)
    {
        configurationService
            .Changed
            .Subscribe(conf =>
            {
                // Disposing the old scope releases the client resolved from it before its
                // replacement is created.
                _clientScope?.Dispose();
                _clientScope = _lifetimeScope.BeginLifetimeScope();
                // The new configuration reaches the client's constructor as the parameter named
                // configuration.
                _reissClient = _clientScope.Resolve<IReissClient>(
                    new NamedParameter("configuration", conf));

                _logger.Information("Configuration update — client Reiss re-create.");
            })
            .DisposeWith(_subscriptions);
    }
    
    /// <summary>
    /// Подписка на события изменения окон,
    /// </summary>
    private void SubscribeToScreenChange()
    {
        _notificationService
            .ScreenChanged
            .Subscribe(ScreenChangeHandler)
            .DisposeWith(_runSubscriptions);
    }

    /// <summary>
    /// Подписка на события запуска процесса Reiss (UI)
    /// </summary>
    private void SubscribeToAppRunEvents()
    {
        RxHandlers.RunReissApp
            .Subscribe(HandleReissAppRunState)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Обработчик события запуска процесса Reiss (UI)
    /// </summary>
    private void HandleReissAppRunState(bool isRunning)
    {
        // The requested state is already applied, so there is nothing to start or stop.
        if (isRunning == _isStart)
        {
            return;
        }

        try
        {
            if (isRunning)
            {
                // The order matters: the pipe server starts and the client registers before the
                // subscriptions can push orders. The block is waited on synchronously, so _isStart
                // changes only after every step succeeds.
                Observable.StartAsync(async _ =>
                {
                    await _pipeServer.StartServer<ReissOrderHandler>(Callback, token: _cts.Token);
                    // Registration uses whichever client the latest configuration change resolved.
                    _reissClient!.Registration();
                    _logger.Information("Registration in service Reiss completed.");
                    SubscribeToOrderEvents();
                    SubscribeToScreenChange();
                    _logger.Information("Pipe server started.");
                }).Wait();
            }
            else
            {
                _pipeServer.StopServer();
                // Unlike Dispose, Clear disposes the run subscriptions but leaves the set usable
                // for the next start.
                _runSubscriptions.Clear();
                _logger.Information("Pipe server stopped.");
            }

            // Not reached when a step throws, so a failed start leaves _isStart false and the next
            // true notification tries again.
            _isStart = isRunning;
        }
        catch (Exception e)
        {
            _logger.Error(e, "HandleReissAppRunState error.");
        }
    }

    /// <summary>
    /// Обработчик каллбэка.
    /// Callback используется Reiss (UI) для открытия заказа.
    /// </summary>
    private void Callback(ReissOrderHandler order)
    {
        _logger.Information("HandleReissAppRunState callback.\r\n{@0}", order);
        // Feeds the filter from SubscribeToOrderEvents; while no run subscriptions exist, the
        // message reaches no handler.
        _orderSubject.OnNext(order);
    }

    /// <summary>
    /// Обработка события смены окна.
    /// </summary>
    private void ScreenChangeHandler(IScreen screen)
    {
        _logger.Information("HandleScreenChangeHandler called. current screen: {@0}", screen.GetType().FullName);

        // The edit and pay screens record their order id; any other screen clears the id and hides
        // the order currently displayed.
        switch (screen)
        {
            case IOrderEditScreen orderScreen:
                _currentScreen.OrderId = orderScreen.Order.Id;
                _currentScreen.CurrentScreen = screen;
                break;
            case IOrderPayScreen payScreen:
                _currentScreen.OrderId = payScreen.Order.Id;
                _currentScreen.CurrentScreen = screen;
                break;
            default:
                _currentScreen.OrderId = null;
                _currentScreen.CurrentScreen = screen;
                _reissClient!.UnShowOrder();
                break;
        }

        _logger.Information("Screen change handler called. open order with id - {0}", _currentScreen.OrderId);
    }

    public void Dispose()
    {
        _subscriptions?.Dispose();
        _runSubscriptions.Dispose();
        _clientScope?.Dispose();

        // The token source is cancelled and disposed once; a second Dispose finds it already
        // cancelled and skips both calls.
        if (!_cts.IsCancellationRequested)
        {
            _cts?.Cancel();
            _cts?.Dispose();
        }
    }
}
