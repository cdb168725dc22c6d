/*
 * Observable summary of a course's expiry-extension state: flags for expired, allowed and
 * exhausted, the maximum and remaining request counts, and the latest request.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class ExtendExpiryRequestDetail : ObservableObject
    {
        [ObservableProperty]
        private bool has_expired;

        [ObservableProperty]
        private bool expiry_extend_request_allowed;

        [ObservableProperty]
        private bool has_expiry_extend_request_exhausted;

        [ObservableProperty]
        private int max_expiry_extend_request_count;

        [ObservableProperty]
        private int remaining_expiry_extend_request_count;

        /// <summary>
        /// Null when no extension request is attached.
        /// </summary>
        [ObservableProperty]
        private ExpiryExtendRequest? expiry_extend_request;
    }
}
