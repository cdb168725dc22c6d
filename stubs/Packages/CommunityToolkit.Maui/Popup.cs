// Stand-in for the NuGet package "CommunityToolkit.Maui": the v1 popup API LantaVia calls
// (Popup, Close, Page.ShowPopup, Page.ShowPopupAsync) and the toolkit XAML namespace.
// Own addition for the headless Host: the static PopupHost below lists the open popups and raises
// Shown/Closed, and TapOutside does what a tap outside a popup does.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Views;

[ContentProperty(nameof(Content))]
public class Popup : Element
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(
        nameof(Content), typeof(View), typeof(Popup), propertyChanged: (b, o, n) =>
        {
            var popup = (Popup)b;
            if (o is View old) popup.RemoveLogicalChild(old);
            if (n is View view) popup.AddLogicalChild(view); // parent + inherited BindingContext
        });
    public static readonly BindableProperty SizeProperty =
        BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));
    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    TaskCompletionSource<object?>? _result;

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    public Size Size { get => (Size)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    /// <summary>Closes the popup; ShowPopupAsync completes with result. Does nothing if it is not open.</summary>
    public void Close(object? result = null)
    {
        if (!PopupHost.Remove(this)) return;
        _result?.TrySetResult(result);
    }

    internal Task<object?> Show(Page page)
    {
        if (PopupHost.IsOpen(this)) return _result!.Task;
        _result = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        Parent = page; // the page's BindingContext and MauiContext reach the content
        var task = _result.Task;
        PopupHost.Add(this);
        return task;
    }
}

public static class PopupExtensions
{
    public static void ShowPopup(this Page page, Popup popup) => popup.Show(page);

    public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);
}

/// <summary>Console hook (stand-in's own): the open popups, oldest first, and their show/close events.</summary>
public static class PopupHost
{
    static readonly List<Popup> _open = new();

    public static IReadOnlyList<Popup> Open { get { lock (_open) return _open.ToArray(); } }
    public static event Action<Popup>? Shown;
    public static event Action<Popup>? Closed;

    /// <summary>A tap outside the popup: closes it with a null result if it allows that.</summary>
    public static bool TapOutside(Popup popup)
    {
        if (!popup.CanBeDismissedByTappingOutsideOfPopup || !IsOpen(popup)) return false;
        popup.Close();
        return true;
    }

    internal static bool IsOpen(Popup popup) { lock (_open) return _open.Contains(popup); }

    internal static void Add(Popup popup)
    {
        lock (_open) _open.Add(popup);
        Shown?.Invoke(popup);
    }

    internal static bool Remove(Popup popup)
    {
        lock (_open) if (!_open.Remove(popup)) return false;
        Closed?.Invoke(popup);
        return true;
    }
}
