/*
 * Builds the configuration window in code, not XAML. A panel bound one-way to the view shows the
 * operation name, a busy bar while locked, the configuration text and the errors. Closing the
 * window and cancelling the view's token are linked, so either one ends both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.UI;

namespace Plugin.App.Extensions;

public static class ViewManagerExtension
{
    /// <summary>
    /// Открытие немодального окна конфигурации плагина
    /// </summary>
    public static void ShowConfigurationView(this IViewManager viewManager, IPluginConfigurationView view)
    {
        var panel = new StackPanel { Margin = new Thickness(12), DataContext = view };
        panel.Children.Add(Bind(new TextBlock(), TextBlock.TextProperty, nameof(view.OperationName)));
        // "IsLocked" and "Errors" are given as strings because the interface lacks them. The
        // binding resolves them at run time on the actual object, for example
        // PluginConfigurationView.
        panel.Children.Add(Bind(new ProgressBar { IsIndeterminate = true, Height = 4 }, UIElement.VisibilityProperty, "IsLocked", new BooleanToVisibilityConverter()));
        panel.Children.Add(Bind(new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap }, TextBox.TextProperty, nameof(view.Configuration)));
        panel.Children.Add(Bind(new TextBlock { Foreground = Brushes.Red }, TextBlock.TextProperty, "Errors"));

        var window = new Window { Title = "Reiss", Content = panel, Width = 480, SizeToContent = SizeToContent.Height };
        // Lets the view know the window is on screen.
        window.Loaded += (_, _) => view.ConfigurationIsLoaded = true;
        // Closing the window cancels the view's token through Close.
        window.Closed += (_, _) => view.Close();
        // The callback runs on the thread that cancels, so the close is sent through the window's
        // dispatcher.
        view.Token.Register(() => window.Dispatcher.BeginInvoke(new Action(window.Close)));
        // Show is non-modal and returns at once.
        window.Show();
    }

    private static FrameworkElement Bind(FrameworkElement element, DependencyProperty property, string path, IValueConverter? converter = null)
    {
        element.SetBinding(property, new Binding(path) { Mode = BindingMode.OneWay, Converter = converter });
        return element;
    }
}
