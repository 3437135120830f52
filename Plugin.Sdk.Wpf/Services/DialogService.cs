/*
 * Opens a modal window for a view model. The view model is resolved from the Autofac scope with
 * the given parameters. Its view type is found in the same assembly by name, and the window
 * carries the chosen theme dictionary.
 */
using System;
using System.Windows;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.Sdk.Wpf.Services;

/// <summary>
/// Модальные окна: view модель из контейнера, её View по имени (...ViewModels.XViewModel -> ...Views.XView)
/// </summary>
public class DialogService : IDialogService
{
    private readonly ILifetimeScope _scope;
    private readonly ResourceService _resourceService;

    public DialogService(ILifetimeScope scope, ResourceService resourceService)
    {
        _scope = scope;
        _resourceService = resourceService;
    }

    public void ShowDialog<TViewModel>(params Parameter[] parameters) where TViewModel : notnull
    {
        var viewModel = _scope.Resolve<TViewModel>(parameters);
        // Replace changes every "ViewModel" in the full name:
        // "Plugin.App.Wpf.ViewModels.MainViewModel" becomes "Plugin.App.Wpf.Views.MainView". The
        // view needs a public parameterless constructor for Activator.
        var viewType = typeof(TViewModel).Assembly.GetType(typeof(TViewModel).FullName!.Replace("ViewModel", "View"))
                       ?? throw new InvalidOperationException($"View for {typeof(TViewModel).Name} not found");

        var window = new Window
        {
            Title = "Reiss",
            Content = Activator.CreateInstance(viewType),
            DataContext = viewModel,
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };
        // The theme is whatever ThemeUri holds when the window is opened.
        window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(_resourceService.ThemeUri, UriKind.Relative) });
        // Blocks the caller until the window is closed.
        window.ShowDialog();
    }
}
