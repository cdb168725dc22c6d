using CommunityToolkit.Maui;
using Microsoft.UI.Dispatching;
using Syncfusion.Maui.Toolkit.Hosting;
using LantaVia.Extenstions;
using LantaVia.Platforms.Windows;
using Window = Microsoft.UI.Xaml.Window;

namespace LantaVia.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        // Loads the compiled XAML for this application class; it has to run before any MAUI setup
        // happens.
        this.InitializeComponent();
    }

    /// <summary>
    /// All MAUI hosting and service registration is handed to the shared MauiProgram, so the
    /// Windows head adds nothing of its own.
    /// </summary>
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

}
