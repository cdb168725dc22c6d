/*
 * Wraps a single Dashboard_Data object, which starts null, behind a notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class DashboardModal: ObservableObject
    {
       [ObservableProperty]
       public Dashboard_Data dashboard_data;
    }
}
