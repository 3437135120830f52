/*
 * Shows IMessageService messages as WPF message boxes; each call blocks until the box is
 * dismissed. ShowYesNo and ShowError use the fixed title "Reiss", and the others use the caller's
 * title.
 */
using System;
using System.Windows;
using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Wpf.Services;

/// <summary>
/// Сообщения пользователю в MessageBox
/// </summary>
public class MessageService : IMessageService
{
    private const string Title = "Reiss";

    public void ShowYesNo(string message, Action onYes)
    {
        if (MessageBox.Show(message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            // A "No" or a closed box runs nothing.
            onYes();
        }
    }

    public void ShowWarning(string message, string title) =>
        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);

    public void ShowError(string message) =>
        MessageBox.Show(message, Title, MessageBoxButton.OK, MessageBoxImage.Error);

    public void ShowInformation(string message, string title, Action onClose)
    {
        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        // Runs after the box is closed, because that box has only an OK button.
        onClose();
    }

    /// <summary>
    /// DefaultDesktopOnly shows the box on the active desktop without an owner window.
    /// </summary>
    public void ShowErrorTransparency(string message, string title) =>
        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
}
