/*
 * Draws a toggle switch as a rounded Border track holding a round Border thumb, kept in step with
 * the bindable IsToggled value. A tap flips IsToggled or, when a command can run, executes that
 * command instead. Every IsToggled change then passes through OnIsToggledChanged, which redraws
 * the switch and raises Toggled. UpdateVisualState turns the state and colour properties into the
 * parts' look, fading colours through ColorTo when animating. It also sets _isAnimating, so
 * OnTapped ignores taps during a fade.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace LantaVia.CustomViews
{
    public class CustomSwitch : ContentView
    {
        /// <summary>
        /// Built in CreateSwitch; UpdateVisualState does nothing while either of these is null.
        /// </summary>
        private Border _track;
        private Border _thumb;
        /// <summary>
        /// Cleared at the end of UpdateVisualState, after any awaited fades have finished.
        /// </summary>
        private bool _isAnimating;

        /// <summary>
        /// TwoWay by default, so the new value from a tap is written back to a bound source.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(CustomSwitch), false, 
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnIsToggledChanged);

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        /// <summary>
        /// The colour properties have no change callback of their own; OnPropertyChanged repaints
        /// without animation when any of them changes.
        /// </summary>
        public static readonly BindableProperty OnTrackColorProperty =
            BindableProperty.Create(
                propertyName: nameof(OnTrackColor),
                returnType: typeof(Color),
                declaringType: typeof(CustomSwitch),
                defaultValue: Colors.Black
            );

        public Color OnTrackColor
        {
            get => (Color)GetValue(OnTrackColorProperty);
            set => SetValue(OnTrackColorProperty, value);
        }

        public static readonly BindableProperty OffTrackColorProperty =
            BindableProperty.Create(
                propertyName: nameof(OffTrackColor),
                returnType: typeof(Color),
                declaringType: typeof(CustomSwitch),
                defaultValue: Colors.LightGray
            );

        public Color OffTrackColor
        {
            get => (Color)GetValue(OffTrackColorProperty);
            set => SetValue(OffTrackColorProperty, value);
        }

        public static readonly BindableProperty OnThumbColorProperty =
            BindableProperty.Create(
                propertyName: nameof(OnThumbColor),
                returnType: typeof(Color),
                declaringType: typeof(CustomSwitch),
                defaultValue: Colors.White
            );

        public Color OnThumbColor
        {
            get => (Color)GetValue(OnThumbColorProperty);
            set => SetValue(OnThumbColorProperty, value);
        }

        public static readonly BindableProperty OffThumbColorProperty =
            BindableProperty.Create(
                propertyName: nameof(OffThumbColor),
                returnType: typeof(Color),
                declaringType: typeof(CustomSwitch),
                defaultValue: Colors.Black
            );

        public Color OffThumbColor
        {
            get => (Color)GetValue(OffThumbColorProperty);
            set => SetValue(OffThumbColorProperty, value);
        }

        public static readonly BindableProperty TrackBorderColorProperty =
            BindableProperty.Create(
                propertyName: nameof(TrackBorderColor),
                returnType: typeof(Color),
                declaringType: typeof(CustomSwitch),
                defaultValue: Colors.Gray
            );

        public Color TrackBorderColor
        {
            get => (Color)GetValue(TrackBorderColorProperty);
            set => SetValue(TrackBorderColorProperty, value);
        }

        /// <summary>
        /// OnTapped checks CanExecute with CommandParameter to decide whether a tap runs this
        /// command or flips IsToggled.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                propertyName: nameof(Command),
                returnType: typeof(ICommand),
                declaringType: typeof(CustomSwitch),
                defaultValue: null
            );

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                propertyName: nameof(CommandParameter),
                returnType: typeof(object),
                declaringType: typeof(CustomSwitch),
                defaultValue: null
            );

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public event EventHandler<ToggledEventArgs> Toggled;

        public CustomSwitch()
        {
            CreateSwitch();
        }

        private void CreateSwitch()
        {
            // A corner radius of half the height makes the 60 by 32 track a pill and the 20 by 20
            // thumb a circle. The Grid lets the thumb sit at either end of the track.
            _track = new Border
            {
                WidthRequest = 60,
                HeightRequest = 32,
                StrokeThickness = 1.5,
                Stroke = TrackBorderColor,
                StrokeShape = new RoundRectangle { CornerRadius = 16 },
                BackgroundColor = OffTrackColor
            };

            _thumb = new Border
            {
                WidthRequest = 20,
                HeightRequest = 20,
                StrokeShape = new RoundRectangle { CornerRadius = 10 },
                BackgroundColor = OffThumbColor,
                Margin = new Thickness(3),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            var grid = new Grid();
            grid.Children.Add(_thumb);
            _track.Content = grid;

            // The recognizer is on the track, so a tap anywhere on it counts.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnTapped;
            _track.GestureRecognizers.Add(tapGesture);

            Content = _track;
            
            // Paints the default off state at once; colours set later arrive through
            // OnPropertyChanged.
            UpdateVisualState(false);
        }

        private async void OnTapped(object sender, EventArgs e)
        {
            if (_isAnimating) return;

            bool newValue = !IsToggled;
            
            // A runnable command replaces the toggle. IsToggled is left as it is, so the switch
            // moves only if the command or a binding later sets it, and newValue is used only when
            // no command runs.
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
                return;
            }
            
            IsToggled = newValue;
        }

        private static void OnIsToggledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CustomSwitch control)
            {
                // Fires for every IsToggled change, including ones made by a binding or a command,
                // not only taps. Only a switch in a window animates: the animation is looked up
                // through it, so before that the state is applied at once.
                control.UpdateVisualState(animate: control.Window is not null);
                control.Toggled?.Invoke(control, new ToggledEventArgs((bool)newValue));
            }
        }

        /// <summary>
        /// A change to any colour property repaints at once. IsToggled is not in this list because
        /// its own callback already redraws with animation.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            
            if (propertyName == nameof(OnTrackColor) || 
                propertyName == nameof(OffTrackColor) ||
                propertyName == nameof(OnThumbColor) ||
                propertyName == nameof(OffThumbColor) ||
                propertyName == nameof(TrackBorderColor))
            {
                UpdateVisualState(false);
            }
        }

        private async void UpdateVisualState(bool animate)
        {
            if (_track == null || _thumb == null) return;

            // Set before the first await, so a tap during the fade is ignored.
            _isAnimating = animate;
            
            Color trackColor = IsToggled ? OnTrackColor : OffTrackColor;
            Color thumbColor = IsToggled ? OnThumbColor : OffThumbColor;
            LayoutOptions horizontalOptions = IsToggled ? LayoutOptions.End : LayoutOptions.Start;
            // When on, the thumb sits at End with a right margin of 3; when off, it sits at Start
            // with a left margin of 3. Either way it stays 3 units from the grid's edge.
            Thickness margin = IsToggled ? 
                new Thickness(0, 3, 3, 3) : 
                new Thickness(3, 3, 0, 3);

            if (animate)
            {
                // Both fades start from the colour each part currently shows and run side by side
                // for 200 ms.
                var tasks = new List<Task>
                {
                    _track.ColorTo(_track.BackgroundColor, trackColor, c => _track.BackgroundColor = c, 200),
                    _thumb.ColorTo(_thumb.BackgroundColor, thumbColor, c => _thumb.BackgroundColor = c, 200)
                };
                
                // Position is not animated: the thumb jumps to its new end while the colours fade.
                _thumb.HorizontalOptions = horizontalOptions;
                _thumb.Margin = margin;
                
                await Task.WhenAll(tasks);
            }
            else
            {
                _track.BackgroundColor = trackColor;
                _thumb.BackgroundColor = thumbColor;
                _thumb.HorizontalOptions = horizontalOptions;
                _thumb.Margin = margin;
            }
            
            // The stroke is refreshed on both paths, so a TrackBorderColor change reaches the
            // border here.
            _track.Stroke = TrackBorderColor;
            _isAnimating = false;
        }
    }

    public static class AnimationExtensions
    {
        /// <summary>
        /// Blends each RGBA channel linearly by the animation's progress f, which runs from 0 to 1,
        /// and hands the colour to callback on each frame. For example, red going from 0.2 to 1.0
        /// gives 0.6 at f = 0.5. A null easing means linear, and the task completes with the
        /// finished callback's flag once the animation ends.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();
            
            self.Animate("ColorTo", new Animation(f => 
                {
                    var r = fromColor.Red + (toColor.Red - fromColor.Red) * f;
                    var g = fromColor.Green + (toColor.Green - fromColor.Green) * f;
                    var b = fromColor.Blue + (toColor.Blue - fromColor.Blue) * f;
                    var a = fromColor.Alpha + (toColor.Alpha - fromColor.Alpha) * f;
                    callback(new Color((float)r, (float)g, (float)b, (float)a));
                }), 
                length: length, 
                easing: easing,
                finished: (v, c) => taskCompletionSource.SetResult(c));
                
            return taskCompletionSource.Task;
        }
    }
}
