// Stand-in for the NuGet package "CommunityToolkit.Maui": TouchBehavior with the properties
// LantaVia's XAML sets. A tap on the view (its TapGestureRecognizers) shows PressedBackgroundColor
// for DefaultAnimationDuration ms, then restores the colour.
namespace CommunityToolkit.Maui.Behaviors;

public class TouchBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty DefaultAnimationDurationProperty =
        BindableProperty.Create(nameof(DefaultAnimationDuration), typeof(int), typeof(TouchBehavior), 0);
    public static readonly BindableProperty DefaultAnimationEasingProperty =
        BindableProperty.Create(nameof(DefaultAnimationEasing), typeof(Easing), typeof(TouchBehavior));
    public static readonly BindableProperty PressedBackgroundColorProperty =
        BindableProperty.Create(nameof(PressedBackgroundColor), typeof(Color), typeof(TouchBehavior));

    public int DefaultAnimationDuration { get => (int)GetValue(DefaultAnimationDurationProperty); set => SetValue(DefaultAnimationDurationProperty, value); }
    public Easing? DefaultAnimationEasing { get => (Easing?)GetValue(DefaultAnimationEasingProperty); set => SetValue(DefaultAnimationEasingProperty, value); }
    public Color? PressedBackgroundColor { get => (Color?)GetValue(PressedBackgroundColorProperty); set => SetValue(PressedBackgroundColorProperty, value); }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        // Reacts only to completed taps, and only through the TapGestureRecognizers the view has
        // when the behavior attaches. The toolkit's TouchBehavior follows the press itself through
        // platform touch input and animates with DefaultAnimationEasing, which this stub ignores.
        if (bindable is View view)
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.Tapped += OnTapped;
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        if (bindable is View view)
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.Tapped -= OnTapped;
        base.OnDetachingFrom(bindable);
    }

    async void OnTapped(object? sender, TappedEventArgs e)
    {
        if (sender is not TapGestureRecognizer { Parent: VisualElement view } || PressedBackgroundColor is null) return;
        var normal = view.BackgroundColor;
        view.BackgroundColor = PressedBackgroundColor;
        await Task.Delay(Math.Max(DefaultAnimationDuration, 0));
        view.BackgroundColor = normal;
    }
}
