/*
 * Lists the student's notifications and dismisses them one at a time. Both appearing and each
 * dismissal go through LoadNotifications, so the list is fetched again after every change.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Extenstions;

namespace LantaVia.Views.CorePages;

/// <summary>
/// The student's notifications from HomePageApiService (there is no view model); each row's button
/// dismisses that notification on the server and reloads the list.
/// </summary>
public partial class Notifications : ContentPage
{
    private readonly HomePageApiService service;

    public Notifications(HomePageApiService service)
    {
        InitializeComponent();
        this.service = service;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadNotifications();
    }

    private async Task LoadNotifications()
    {
        var res = await service.GetNotifications();
        // On failure the previous ItemsSource stays bound, and the warning shows only when
        // ShouldMaskError is false for the message.
        if (res.Status == Status.Success && res.Data != null)
            notificationsList.ItemsSource = res.Data.Notifications;
        else if (!res.Message.ShouldMaskError())
            await DisplayAlert("Warning", res.Message, "OK");
    }

    private async void OnDismissClicked(object sender, EventArgs e)
    {
        // The pressed button's BindingContext is its row's item; any other context makes the click
        // do nothing.
        if (((BindableObject)sender).BindingContext is not Notification notification) return;
        var res = await service.MarkNotificationRead(notification.Id);
        if (res.Status != Status.Success && !res.Message.ShouldMaskError())
            await DisplayAlert("Warning", res.Message, "OK");
        // Reloads whether or not the dismissal succeeded, so the list reflects the server's
        // current state either way.
        await LoadNotifications();
    }
}
