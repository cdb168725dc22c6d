/*
 * Reply carrying a success flag and a message, each exposed as a generated change-notifying
 * property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class ExtendCourseItemAccessReply : ObservableObject
    {
        [ObservableProperty]
        bool success;

        [ObservableProperty]
        string message;
    }
}
