using System;
using System.Threading;
using Resto.Front.Api;

namespace Plugin.Sdk.Models;

/// <summary>
/// Уведомление на кассе
/// </summary>
public class NotifyMessage
{
    public string NotificationText { get; set; } = "";

    /// <summary>
    /// Показ уведомления, если token не отменён
    /// </summary>
    public void SendMessage(CancellationToken token)
    {
        if (token.IsCancellationRequested)
        {
            return;
        }

        PluginContext.Operations.AddNotificationMessage(NotificationText, "Reiss", TimeSpan.FromSeconds(5));
    }
}
