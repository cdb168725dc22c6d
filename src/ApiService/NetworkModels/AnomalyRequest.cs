 /*
  * Carries an anomaly report; the toolkit generates observable At, Event and Data properties from
  * these fields.
  */
 using CommunityToolkit.Mvvm.ComponentModel;

 namespace LantaVia.ApiService.NetworkModels;

public partial class AnomalyRequest : ObservableObject
{
    [ObservableProperty]
    private string at;
    
    [ObservableProperty]
    private string @event;
    
    [ObservableProperty]
    private string data;
}
