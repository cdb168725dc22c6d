/*
 * Fetches a live class list, either without a course id or for a given course, and exposes it as
 * LiveClasses for binding. Both methods are async void, so callers cannot await their completion.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Extenstions;

namespace LantaVia.ViewModels;

public partial class LiveClassesViewModel(LiveClassApiService viewModel) : ObservableObject
{
    private LiveClassApiService liveClassService = viewModel;

    [ObservableProperty] private LiveClassList liveClasses = new();

    public async void getLiveClasses()
    {
        var res = await liveClassService.GetLiveClassesList();
        // A failed or empty result leaves the previous LiveClasses unchanged, and its message is
        // shown unless masked.
        if (res.Status == Status.Success && res.Data != null)
        {
            LiveClasses = res.Data;
        }
        else if (!res.Message.ShouldMaskError())
        {
            await Shell.Current.DisplayAlert("Warning", res.Message, "OK");
        }
    }
    
    public async void getCourseSpecificLiveClasses(string courseId)
    {
        // Follows the same flow as getLiveClasses, but passes the course id to the service.
        var res = await liveClassService.GetLiveClassesList(courseId);
        if (res.Status == Status.Success && res.Data != null)
        {
            LiveClasses = res.Data;
        }
        else if (!res.Message.ShouldMaskError())
        {
            await Shell.Current.DisplayAlert("Warning", res.Message, "OK");
        }
    }
}
