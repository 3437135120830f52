using System;
using Resto.Front.Api.Data.Screens;

namespace Plugin.App.Models;

/// <summary>
/// Модель данных текущих открытий окон плагина
/// </summary>
public class CurrentScreenData
{
    /// <summary>
    /// Id открытого заказа
    /// </summary>
    public Guid? OrderId { get; set; }
    /// <summary>
    /// Текущий окно
    /// </summary> 
    public IScreen? CurrentScreen { get; set; }
}
