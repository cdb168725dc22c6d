/*
 * ExpandableLabel shows a shortened preview of a text and, when the text is longer than
 * PreviewLength, a button that opens a TextPopup with the full text in the same styling. Each
 * bindable property has a static change callback. Depending on the property, the callback either
 * copies the new value onto the inner label or button, or re-runs UpdatePreviewText. These
 * callbacks use _previewLabel and _viewMoreButton directly, so they rely on the constructor having
 * built both views first. The popup is created on each click, and its open and close are reported
 * to the host through the PopupOpened and PopupClosed events.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui.Views;

namespace LantaVia.CustomViews
{
    public class ExpandableLabel : ContentView
    {
        /// <summary>
        /// Shows the truncated text; the style callbacks below write to it directly.
        /// </summary>
        private Label _previewLabel;
        /// <summary>
        /// Its visibility is set by UpdatePreviewText and UpdateViewMoreButtonVisibility, never by
        /// the caller.
        /// </summary>
        private Button _viewMoreButton;
        /// <summary>
        /// Stacks the preview above the button with no spacing and becomes the view's Content.
        /// </summary>
        private StackLayout _mainContainer;

        // Popup size properties
        public double PopupWidth
        {
            get => (double)GetValue(PopupWidthProperty);
            set => SetValue(PopupWidthProperty, value);
        }

        /// <summary>
        /// Has no change callback, like PopupWidth; both are read only when a popup is created, so
        /// changing them does not resize a popup already on screen.
        /// </summary>
        public double PopupHeight
        {
            get => (double)GetValue(PopupHeightProperty);
            set => SetValue(PopupHeightProperty, value);
        }

        // Text property holding the full text
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        // PreviewLength property to control the preview length
        public int PreviewLength
        {
            get => (int)GetValue(PreviewLengthProperty);
            set => SetValue(PreviewLengthProperty, value);
        }

        // ViewMoreText property to control the view more button text
        public string ViewMoreText
        {
            get => (string)GetValue(ViewMoreTextProperty);
            set => SetValue(ViewMoreTextProperty, value);
        }

        // ShowViewMoreButton property to control the view more button visibility
        public bool ShowViewMoreButton
        {
            get => (bool)GetValue(ShowViewMoreButtonProperty);
            set => SetValue(ShowViewMoreButtonProperty, value);
        }

        // Properties to control text styling
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public double LineHeight
        {
            get => (double)GetValue(LineHeightProperty);
            set => SetValue(LineHeightProperty, value);
        }

        // Font family property
        public string FontFamily
        {
            // Null by default, in which case the label and button keep their platform font.
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }
        /// <summary>
        /// Raised just before the popup is shown, so handlers run while the popup is not yet
        /// visible.
        /// </summary>
        public event EventHandler PopupOpened;        // Event to notify when popup opens

        /// <summary>
        /// Relayed from TextPopup.PopupClosed, which that class raises only from its close button;
        /// a dismissal by tapping outside the popup does not raise it.
        /// </summary>
        public event EventHandler PopupClosed; // Event to notify when popup closes
        private void OnPopupClosed(object s, EventArgs args)
        {
            PopupClosed?.Invoke(this, EventArgs.Empty);
        }
        // BindableProperty for Text
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(ExpandableLabel),
                string.Empty,
                BindingMode.TwoWay,
                propertyChanged: OnTextChanged);

        // BindableProperty for PreviewLength
        public static readonly BindableProperty PreviewLengthProperty =
            BindableProperty.Create(
                nameof(PreviewLength),
                typeof(int),
                typeof(ExpandableLabel),
                100,
                BindingMode.TwoWay,
                propertyChanged: OnPreviewLengthChanged);

        // BindableProperty for ViewMoreText
        public static readonly BindableProperty ViewMoreTextProperty =
            BindableProperty.Create(
                nameof(ViewMoreText),
                typeof(string),
                typeof(ExpandableLabel),
                "View More",
                BindingMode.TwoWay,
                propertyChanged: OnViewMoreTextChanged);

        // BindableProperty for ShowViewMoreButton
        public static readonly BindableProperty ShowViewMoreButtonProperty =
            BindableProperty.Create(
                nameof(ShowViewMoreButton),
                typeof(bool),
                typeof(ExpandableLabel),
                true,
                BindingMode.TwoWay,
                propertyChanged: OnShowViewMoreButtonChanged);

        // BindableProperty for PopupWidth
        public static readonly BindableProperty PopupWidthProperty =
            BindableProperty.Create(
                nameof(PopupWidth),
                typeof(double),
                typeof(ExpandableLabel),
                350d,
                BindingMode.TwoWay,
                propertyChanged: null);

        // BindableProperty for PopupHeight
        public static readonly BindableProperty PopupHeightProperty =
            BindableProperty.Create(
                nameof(PopupHeight),
                typeof(double),
                typeof(ExpandableLabel),
                500d,
                BindingMode.TwoWay,
                propertyChanged: null);

        // BindableProperty for FontSize
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(
                nameof(FontSize),
                typeof(double),
                typeof(ExpandableLabel),
                14d,
                BindingMode.TwoWay,
                propertyChanged: OnFontSizeChanged);

        // BindableProperty for TextColor
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                nameof(TextColor),
                typeof(Color),
                typeof(ExpandableLabel),
                Colors.Black,
                BindingMode.TwoWay,
                propertyChanged: OnTextColorChanged);

        // BindableProperty for FontAttributes
        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(
                nameof(FontAttributes),
                typeof(FontAttributes),
                typeof(ExpandableLabel),
                FontAttributes.None,
                BindingMode.TwoWay,
                propertyChanged: OnFontAttributesChanged);

        // BindableProperty for LineHeight
        public static readonly BindableProperty LineHeightProperty =
            BindableProperty.Create(
                nameof(LineHeight),
                typeof(double),
                typeof(ExpandableLabel),
                1.2d,
                BindingMode.TwoWay,
                propertyChanged: OnLineHeightChanged);

        // BindableProperty for FontFamily
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(
                nameof(FontFamily),
                typeof(string),
                typeof(ExpandableLabel),
                null,
                BindingMode.TwoWay,
                propertyChanged: OnFontFamilyChanged);

        public ExpandableLabel()
        {
            InitializeControl();
        }

        /// <summary>
        /// Copies the property values current at construction, which are the defaults, onto the new
        /// views. Values set later, for example from XAML, reach the views through the change
        /// callbacks.
        /// </summary>
        private void InitializeControl()
        {
            // Create preview label
            _previewLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = FontSize,
                TextColor = TextColor,
                FontAttributes = FontAttributes,
                LineHeight = LineHeight,
                FontFamily = FontFamily,
                MaxLines = -1 // Set to -1 to allow text to wrap without limiting lines
            };

            // Create view more button with transparent background and blue text
            _viewMoreButton = new Button
            {
                Text = ViewMoreText,
                BackgroundColor = Colors.Transparent,
                TextColor = Color.FromArgb("#044FC0"), // Blue text
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
                FontFamily = FontFamily,
                HeightRequest = 30,
                BorderWidth = 0,
                CornerRadius = 0,
                Padding = new Thickness(0, 5, 10, 5)
            };

            // Add press states
            VisualStateManager.SetVisualStateGroups(_viewMoreButton, new VisualStateGroupList
            {
                new VisualStateGroup
                {
                    // These group and state names are the ones the framework switches between.
                    // While Normal is active, its White background replaces the Transparent value
                    // set on the button above.
                    Name = "CommonStates",
                    States =
                    {
                        new VisualState
                        {
                            Name = "Normal",
                            Setters = {
                                new Setter { Property = Button.TextColorProperty, Value = Color.FromArgb("#044FC0")},
                                new Setter { Property = VisualElement.BackgroundColorProperty, Value=Colors.White }
                            }
                        },
                        new VisualState
                        {
                            Name = "Pressed",
                            Setters = {
                                new Setter { Property = Button.TextColorProperty, Value = Color.FromArgb("#023585")},
                                new Setter { Property = VisualElement.BackgroundColorProperty, Value=Color.FromRgba(224 / 255d, 224 / 255d, 224 / 255d, 0.3) }
                            }
                        },
                        new VisualState
                        {
                            Name = "PointerOver",
                            Setters = {
                                new Setter { Property = Button.TextColorProperty, Value = Color.FromArgb("#023585")},
                                new Setter { Property = VisualElement.BackgroundColorProperty, Value=Color.FromRgba(224 / 255d, 224 / 255d, 224 / 255d, 0.3) }
                            }
                        }
                    }
                }
            });

            // Subscribed once for the life of the control; every click builds a new popup.
            _viewMoreButton.Clicked += OnViewMoreButtonClicked;

            // Create container
            _mainContainer = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                Children = { _previewLabel, _viewMoreButton }
            };

            // Set before UpdatePreviewText, which writes to the label and button assigned above.
            Content = _mainContainer;

            // Initialize preview content
            UpdatePreviewText();
        }

        /// <summary>
        /// A new Text recomputes both the preview and the button visibility.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control.UpdatePreviewText();
            }
        }

        /// <summary>
        /// A new length re-truncates the current text, which can also show or hide the button.
        /// </summary>
        private static void OnPreviewLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control.UpdatePreviewText();
            }
        }

        /// <summary>
        /// Changes only the button caption; whether the button is shown is decided elsewhere.
        /// </summary>
        private static void OnViewMoreTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control._viewMoreButton.Text = control.ViewMoreText;
            }
        }

        /// <summary>
        /// Re-evaluates visibility without touching the preview text.
        /// </summary>
        private static void OnShowViewMoreButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control.UpdateViewMoreButtonVisibility();
            }
        }

        /// <summary>
        /// Only the preview follows FontSize; the button keeps its fixed size of 14.
        /// </summary>
        private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control._previewLabel.FontSize = control.FontSize;
            }
        }

        /// <summary>
        /// The button's colors come from the visual states, so only the preview takes TextColor.
        /// </summary>
        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control._previewLabel.TextColor = control.TextColor;
            }
        }

        private static void OnFontAttributesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control._previewLabel.FontAttributes = control.FontAttributes;
            }
        }

        /// <summary>
        /// LineHeight goes to the preview label only; the popup copies it separately when opened.
        /// </summary>
        private static void OnLineHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ExpandableLabel control)
            {
                control._previewLabel.LineHeight = control.LineHeight;
            }
        }

        private static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The pattern match fails on null, so resetting FontFamily to null leaves the previous
            // family on both the label and the button.
            if (bindable is ExpandableLabel control && newValue is string fontFamily)
            {
                control._previewLabel.FontFamily = fontFamily;
                control._viewMoreButton.FontFamily = fontFamily;
            }
        }

        /// <summary>
        /// Picks between the full text and a cut preview and decides the button's visibility. For
        /// example, with PreviewLength 100 and a text of 150 characters, a space at index 90 gives
        /// the first 90 characters plus "..." and a visible button.
        /// </summary>
        private void UpdatePreviewText()
        {
            // Covers both null and "" Text. The helper then hides the button, because its check
            // also fails on empty text.
            if (string.IsNullOrEmpty(Text))
            {
                _previewLabel.Text = string.Empty;
                UpdateViewMoreButtonVisibility();
                return;
            }

            // Text no longer than the limit is shown whole, and the button is hidden regardless of
            // ShowViewMoreButton.
            if (Text.Length <= PreviewLength)
            {
                _previewLabel.Text = Text;
                _viewMoreButton.IsVisible = false;
            }
            else
            {
                int previewEndIndex = PreviewLength;
                // Searches backwards from index PreviewLength, inclusive. That index is in range
                // because this branch runs only when Text is longer than PreviewLength. A negative
                // PreviewLength would also land here and make LastIndexOf throw
                // ArgumentOutOfRangeException.
                int lastSpaceIndex = Text.LastIndexOf(' ', previewEndIndex);

                // The cut moves back to a space only if the space lies past 80% of the limit,
                // which keeps the preview from shrinking much. With a limit of 100, a space at 90
                // is used, while a space at 50 is ignored and the text is cut mid-word at 100. The
                // check for greater than zero also rejects -1, which means no space was found.
                if (lastSpaceIndex > 0 && lastSpaceIndex > PreviewLength * 0.8)
                {
                    previewEndIndex = lastSpaceIndex;
                }

                // Substring excludes the character at previewEndIndex, so a cut at a space drops
                // that space before the ellipsis. With PreviewLength 0, the preview is just "...".
                _previewLabel.Text = Text.Substring(0, previewEndIndex) + "...";
                UpdateViewMoreButtonVisibility();
            }
        }

        /// <summary>
        /// Shows the button only when it is enabled, the text is non-empty and the text is longer
        /// than the preview, which matches the truncating branch above.
        /// </summary>
        private void UpdateViewMoreButtonVisibility()
        {
            bool shouldShow = ShowViewMoreButton &&
                              !string.IsNullOrEmpty(Text) &&
                              Text.Length > PreviewLength;

            _viewMoreButton.IsVisible = shouldShow;
        }

        /// <summary>
        /// An async void handler, so the caller gets no Task and cannot await the popup. The popup
        /// is built with the property values current at the time of the click and always has the
        /// title "Full View".
        /// </summary>
        private async void OnViewMoreButtonClicked(object sender, EventArgs e)
        {
            // Create popup with configurable width and height
            var popup = new TextPopup(
                Text,      // Pass the text content
                "Full View",   // Title for the popup
                PopupWidth,    // Configurable width
                PopupHeight,    // Configurable height
                FontSize,
                TextColor,
                FontAttributes,
                LineHeight,
                FontFamily
            );

            // The lambda is attached to a fresh popup on each click, so handlers do not pile up on
            // one object. Each close is reported as coming from this control, not from the popup.
            popup.PopupClosed += (s, args) =>
            {
                PopupClosed?.Invoke(this, EventArgs.Empty);

            };

            // Raise the PopupOpened event
            PopupOpened?.Invoke(this, EventArgs.Empty);
            // Show popup using our TextPopup class
            await Application.Current?.MainPage?.ShowPopupAsync(popup);
        }
        // Method to force show popup (for scenarios where you need programmatic control)
        public async Task ShowPopup()
        {
            // Uses the same length condition as the button but ignores ShowViewMoreButton, so the
            // popup can be opened in code even when the button is hidden.
            if (!string.IsNullOrEmpty(Text) && Text.Length > PreviewLength)
            {
                // Runs the click handler with a null sender. Because that handler is async void,
                // the returned Task completes without waiting for the popup to open or close.
                OnViewMoreButtonClicked(null, EventArgs.Empty);
            }
        }
    }
}
