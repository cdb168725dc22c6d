namespace LantaVia;

/// <summary>
/// The shared application: its one window shows the shell built by dependency injection.
/// </summary>
public partial class App : Application
{
    private readonly AppShell shell;

    public App(AppShell shell)
    {
        InitializeComponent();
        this.shell = shell;
    }

    protected override Window CreateWindow(IActivationState? activationState) => new Window(shell);
}
