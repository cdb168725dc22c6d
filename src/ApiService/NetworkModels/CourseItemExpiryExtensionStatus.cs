/*
 * Wraps one expiry-extension detail as an observable property, so bindings are notified when it is
 * replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class CourseItemExpiryExtensionStatus : ObservableObject
    {
        [ObservableProperty]
        private ExtendExpiryRequestDetail expiry_extend_request_detail;
    }
}
