namespace Plugin.App.Wpf.Views;

/// <summary>
/// Окно управления Reiss (UI)
/// </summary>
public partial class MainView
{
    public MainView() => InitializeComponent();
}
