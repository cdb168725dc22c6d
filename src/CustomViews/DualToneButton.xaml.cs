/*
 * Builds a two-tone button whose colors, text and sizing come from bindable properties and are
 * copied onto named elements from the XAML. Color and text changes reach those elements through
 * property-changed callbacks, while height, font size and padding are applied once, in the
 * constructor, through UpdateLayout. A tap on the inner element is passed on as this control's own
 * Clicked event.
 */
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Animations;

namespace LantaVia.CustomViews;

public partial class DualToneButton : ContentView
{
    /// <summary>
    /// Both color properties share OnColorChanged, so changing either one reapplies both colors:
    /// the light color goes to buttonContainer, and the dark color goes to iconContainer and
    /// frameContainer.
    /// </summary>
    public static readonly BindableProperty LightColorProperty = BindableProperty.Create(nameof(LightColor), typeof(Color), typeof(DualToneButton), Colors.LightGray, BindingMode.TwoWay, null, OnColorChanged);
    public static readonly BindableProperty DarkColorProperty = BindableProperty.Create(nameof(DarkColor), typeof(Color), typeof(DualToneButton), Colors.Gray, BindingMode.TwoWay, null, OnColorChanged);
    public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(DualToneButton), string.Empty, BindingMode.TwoWay, null, OnTextChanged);
    public static readonly BindableProperty ButtonHeightRequestProperty = BindableProperty.Create(nameof(ButtonHeightRequest), typeof(double), typeof(DualToneButton), 45.0d, BindingMode.TwoWay);
    /// <summary>
    /// The default is 15 on every side, but only the Left value is used, for both horizontal sides
    /// of the label's padding.
    /// </summary>
    public static readonly BindableProperty ButtonPaddingProperty = BindableProperty.Create(nameof(ButtonPadding), typeof(Thickness), typeof(DualToneButton), new Thickness(15, 15, 15, 15), BindingMode.TwoWay);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(DualToneButton), 16.0d, BindingMode.TwoWay);
    public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(DualToneButton), 16.0d, BindingMode.TwoWay);
    public Color LightColor
    {
        get => (Color)GetValue(LightColorProperty);
        set => SetValue(LightColorProperty, value);
    }
    public Color DarkColor
    {
        get => (Color)GetValue(DarkColorProperty);
        set => SetValue(DarkColorProperty, value);
    }
    public string ButtonText
    {
        get { return (string)GetValue(ButtonTextProperty); }
        set { SetValue(ButtonTextProperty, value); }
    }
    public double ButtonHeightRequest
    {
        get { return (double)GetValue(ButtonHeightRequestProperty); }
        set { SetValue(ButtonHeightRequestProperty, value); }
    }

    public Thickness ButtonPadding
    {
        get { return (Thickness)GetValue(ButtonPaddingProperty); }
        set { SetValue(ButtonPaddingProperty, value); }
    }
    public double FontSize
    {
        get { return (double)GetValue(FontSizeProperty); }
        set { SetValue(FontSizeProperty, value); }
    }
    public double IconSize
    {
        get { return (double)GetValue(IconSizeProperty); }
        set { SetValue(IconSizeProperty, value); }
    }

    public DualToneButton()
    {
        InitializeComponent();
        // This call must come after InitializeComponent, because UpdateLayout writes to the named
        // elements that it creates. Colors and text are not set here, because their callbacks run
        // only when a value is set, not for defaults.
        UpdateLayout();
    }

    private async void OnDualToneButtonClicked(object? sender, EventArgs e)
    {
        // Subscribers get this control as the sender rather than the inner element that was
        // tapped.
        Clicked?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Clicked;

    static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (DualToneButton)bindable;
        control.UpdateText();
    }

    static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DualToneButton control)
        {
            control.UpdateColors();
        }
    }

    public void UpdateColors()
    {
        buttonContainer.BackgroundColor = LightColor;
        iconContainer.BackgroundColor = DarkColor;
        frameContainer.BackgroundColor = DarkColor;
    }
    public void UpdateText()
    {
        buttonLabel.Text = ButtonText;
    }

    void UpdateLayout()
    {
        buttonContainer.HeightRequest = ButtonHeightRequest;
        buttonLabel.FontSize = FontSize;
        // Vertical padding is dropped. For example, a ButtonPadding of (10, 5, 20, 5) gives the
        // label a padding of (10, 0, 10, 0).
        buttonLabel.Padding = new Thickness(ButtonPadding.Left, 0, ButtonPadding.Left, 0);
    }
}
