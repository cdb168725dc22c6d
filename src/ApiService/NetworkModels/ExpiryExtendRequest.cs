/*
 * Observable record of one expiry-extension request: its status, message and title, plus creation
 * and update timestamps that may be null.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class ExpiryExtendRequest : ObservableObject
    {
        [ObservableProperty]
        private string status;

        [ObservableProperty]
        private string message;

        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private DateTime? created_on;

        [ObservableProperty]
        private DateTime? updated_on;
    }
}
