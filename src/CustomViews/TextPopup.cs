using System;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LantaVia.CustomViews
{
    /// <summary>
    /// A fixed-size popup with a title bar and close button, showing the text in a scrolling label.
    /// Its style parameters default to the same values as ExpandableLabel's bindable properties.
    /// </summary>
    public class TextPopup : Popup
    {
        private ScrollView _scrollView;
        private Label _textLabel;
        private Button _closeButton;
        private Grid _topBarGrid;
        private Label _popupTitle;
        /// <summary>
        /// Raised only from the close button, before the popup closes. Other ways of dismissing the
        /// popup do not raise it.
        /// </summary>
        public event EventHandler PopupClosed;
        public TextPopup(string textContent, string title, double width, double height,
           double fontSize = 14, Color textColor = null, FontAttributes fontAttributes = FontAttributes.None,
           double lineHeight = 1.2, string fontFamily = null)
        {
            // The size is fixed. Text longer than the area scrolls inside _scrollView instead of
            // growing the popup.
            Size = new Size(width, height);

            // Tapping outside dismisses the popup without going through OnCloseButtonClicked.
            CanBeDismissedByTappingOutsideOfPopup = true;

            // Initialize the UI components
            InitializePopup(textContent, title, fontSize, textColor ?? Colors.Black,
                           fontAttributes, lineHeight, fontFamily);
        }

        /// <summary>
        /// The top bar sizes to its content in an Auto row, and the scroll view takes the remaining
        /// height in a Star row. This keeps the close button in view however long the text is.
        /// </summary>
        private void InitializePopup(string textContent, string title, double fontSize, Color textColor,
                                   FontAttributes fontAttributes, double lineHeight, string fontFamily)
        {
            // Create top bar with grid layout
            _topBarGrid = new Grid
            {
                ColumnDefinitions =
        {
            new ColumnDefinition { Width = GridLength.Star },
            new ColumnDefinition { Width = GridLength.Auto }
        },
                Padding = new Thickness(0, 5, 0, 5),
                BackgroundColor = Color.FromRgb(245, 245, 245) // Light gray background
            };

            // Create title label
            _popupTitle = new Label
            {
                Text = title,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                FontFamily = fontFamily,
                TextColor = Colors.Black,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 0, 0, 0) // Add padding to avoid overlapping with close button
            };

            // Create close button on the right side
            _closeButton = new Button
            {
                Text = "✕",
                TextColor = Colors.White, // White text on red background
                CornerRadius = 4,
                BackgroundColor = Color.FromRgb(220, 38, 38), // Red background (#dc2626)
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 30,
                HeightRequest = 30,
                Padding = 0,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            _closeButton.Clicked += OnCloseButtonClicked;

            // Create text label with properties matching ExpandableLabel
            _textLabel = new Label
            {
                Text = textContent,
                FontSize = fontSize,
                TextColor = textColor,
                FontAttributes = fontAttributes,
                FontFamily = fontFamily,
                LineHeight = lineHeight,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 15, 20, 20)
            };

            // Create scroll view
            _scrollView = new ScrollView
            {
                Content = _textLabel,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };

            // Create main container with grid layout for proper placement
            var mainContainer = new Grid
            {
                RowDefinitions =
        {
            new RowDefinition { Height = GridLength.Auto }, // For top bar
            new RowDefinition { Height = GridLength.Star }   // For content
        },
                BackgroundColor = Colors.White
            };

            // Position components in the grid
            Grid.SetRow(_topBarGrid, 0);
            // Row 1 is the Star row, so the scroll view gets a bounded height and can scroll. In
            // an Auto row it would grow to the full text height.
            Grid.SetRow(_scrollView, 1);

            // Position title and close button in the top bar
            Grid.SetColumn(_popupTitle, 0);
            // The Auto column fits the 30-wide button plus its margin. The title's Star column
            // takes the remaining width.
            Grid.SetColumn(_closeButton, 1);

            // Add title and close button to top bar
            _topBarGrid.Children.Add(_popupTitle);
            _topBarGrid.Children.Add(_closeButton);

            // Add components to main container
            mainContainer.Children.Add(_topBarGrid);
            mainContainer.Children.Add(_scrollView);

            // Add a frame to make it look nicer with a border
            Content = new Frame
            {
                Content = mainContainer,
                BackgroundColor = Colors.White,
                HasShadow = true,
                CornerRadius = 8,
                Padding = 0,
                BorderColor = Color.FromRgb(224, 224, 224)
            };
        }

        /// <summary>
        /// The event is raised before Close, so handlers run while the popup is still open. Close
        /// passes no result to the awaiting caller.
        /// </summary>
        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // Fire the event first
            PopupClosed?.Invoke(this, EventArgs.Empty);

            // Then close the popup
            Close(null);
        }
    }
}
