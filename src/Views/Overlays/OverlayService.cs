using LantaVia.Views.Overlays; 
using System.Diagnostics.CodeAnalysis; 
  
namespace LantaVia.Views.Overlays; 
  
/// <summary> 
/// Provides services for managing the overlay. 
/// </summary> 
public class OverlayService 
{ 
    /// <summary> 
    /// Initializes a new instance of the <see cref="OverlayService"/> class. 
    /// </summary> 
    /// <param name="overlayView">The overlay view.</param> 
    public OverlayService(OverlayView overlayView) 
    { 
 
    } 
} 
