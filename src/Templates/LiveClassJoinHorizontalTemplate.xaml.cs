using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Templates;

/// <summary>
/// A live class card for the lists of live classes; the page launches the class on AttendClicked.
/// </summary>
public partial class LiveClassJoinHorizontalTemplate : ContentView
{
    public static readonly BindableProperty LiveClassProperty =
        BindableProperty.Create(nameof(LiveClass), typeof(LiveClass), typeof(LiveClassJoinHorizontalTemplate));

    public LiveClass? LiveClass
    {
        get => (LiveClass?)GetValue(LiveClassProperty);
        set => SetValue(LiveClassProperty, value);
    }

    /// <summary>
    /// Raised with the card's live class as the argument; a card with no live class raises nothing.
    /// </summary>
    public event EventHandler<LiveClass>? AttendClicked;

    public LiveClassJoinHorizontalTemplate()
    {
        InitializeComponent();
    }

    private void AttendButton_Clicked(object? sender, EventArgs e)
    {
        if (LiveClass != null)
            AttendClicked?.Invoke(this, LiveClass);
    }
}
