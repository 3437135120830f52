using Autofac.Core;

namespace Plugin.Sdk.Wpf.Interfaces;

/// <summary>
/// Модальные окна плагина
/// </summary>
public interface IDialogService
{
    /// <summary>
    /// Показ окна view модели TViewModel, созданной с parameters
    /// </summary>
    void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : notnull;
}
