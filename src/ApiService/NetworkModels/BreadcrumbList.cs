/*
 * Holds an observable list of breadcrumb items; replacing the list raises a property-changed
 * notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class BreadcrumbList : ObservableObject
    {
        [ObservableProperty]
        public ObservableCollection<Breadcrumb> breadcrumb_items;
    }
}
