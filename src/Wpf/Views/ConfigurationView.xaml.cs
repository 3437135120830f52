namespace Plugin.App.Wpf.Views;

/// <summary>
/// Окно конфигурации плагина
/// </summary>
public partial class ConfigurationView
{
    public ConfigurationView() => InitializeComponent();
}
