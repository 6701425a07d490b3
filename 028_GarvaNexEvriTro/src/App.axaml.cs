/*
 * Loads the application's XAML and, only under a classic desktop lifetime, opens the main window
 * with a new MainWindowViewModel as its data context, then lets the base class finish startup.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using GarvaNex.EvriTro.ViewModels;
using GarvaNex.EvriTro.Views;

namespace GarvaNex.EvriTro;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindowView { DataContext = new MainWindowViewModel() };

        base.OnFrameworkInitializationCompleted();
    }
}
