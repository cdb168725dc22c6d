/*
 * Overlay content view that exposes a bindable Progress value; whenever the value changes, the
 * change callback copies it to the progress bar and a percentage label.
 */
using System.Diagnostics.CodeAnalysis; 
  
namespace LantaVia.Views.Overlays; 
  

  public partial class OverlayView : ContentView 
{ 
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create( 
        nameof(Progress), 
        typeof(double), 
        typeof(OverlayView), 
        0.0, 
        BindingMode.OneWay, 
        propertyChanged: OnProgressChanged); 
 
    public OverlayView() 
    { 
        InitializeComponent(); 
    } 
 
    public double Progress 
    { 
        get => (double)GetValue(ProgressProperty); 
        set => SetValue(ProgressProperty, value); 
    } 
 
    private static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue) 
    { 
        var overlayView = (OverlayView)bindable; 
        overlayView.UpdateProgressUI(); 
    } 
 
    private void UpdateProgressUI() 
    { 
        DownloadProgressBar.Progress = Progress; 
        // P0 rounds to a whole percent, so 0.256 shows as 26 percent in the current culture's
        // format.
        ProgressLabel.Text = $"{Progress:P0}"; // Display progress as a percentage 
    } 
} 
