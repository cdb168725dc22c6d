namespace LantaVia.CustomViews;

public partial class RequestViewAccessStatusView : ContentView
{
    /// <summary>
    /// Set BindingContext to a CourseItemExpiryExtensionStatus, the type the compiled XAML bindings
    /// expect.
    /// </summary>
    public RequestViewAccessStatusView()
    {
        InitializeComponent();
    }
}
