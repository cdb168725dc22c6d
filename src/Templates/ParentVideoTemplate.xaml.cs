/*
 * Re-raises its private click handlers as public events for play, delete, download and
 * video-access requests, and exposes a bindable nullable Expiry flag.
 */
namespace LantaVia.Templates;

public partial class ParentVideoTemplate : ContentView
{
    public event EventHandler? DownloadClickedEvent;
    public event EventHandler? DeleteClickEvent;
    public event EventHandler? PlayClickEvent;

    public event EventHandler? RequestVideoAccessClicked;

    /// <summary>
    /// Registered without a default value, so Expiry stays null until it is bound or set.
    /// </summary>
    public static readonly BindableProperty ExpiryProperty =
 BindableProperty.Create(nameof(Expiry), typeof(bool?), typeof(ParentVideoTemplate));

    public bool? Expiry
    {
        get => (bool?)GetValue(ExpiryProperty);
        set => SetValue(ExpiryProperty, value);
    }

    public ParentVideoTemplate()
    {
        InitializeComponent();
    }

    private void PlayButton_PlayClicked(object sender, EventArgs e)
    {
        // Passes the incoming sender through unchanged; with no subscribers the click is simply
        // dropped.
        PlayClickEvent?.Invoke(sender, e);
    }

    private void DeleteButton_DeleteClicked(object sender, EventArgs e)
    {
        // Unlike the other handlers, this one raises its event with the template itself as sender
        // instead of the incoming sender.
        DeleteClickEvent?.Invoke(this, e);
    }

    private void DownloadButton_DownloadClicked(object? sender, EventArgs e)
    {
        DownloadClickedEvent?.Invoke(sender, e);
    }

    private void RequestVideoAccess_RequestVideoClicked(object? sender, EventArgs e)
    {
        RequestVideoAccessClicked?.Invoke(sender, e);
    }
}
