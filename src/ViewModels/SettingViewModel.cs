/*
 * Lets the settings page switch the system DNS between Cloudflare and automatic settings through
 * the static DNSSettingsManager. It mirrors the current choice in the observable IsUsingCloudflare
 * for binding. The manager's own IsUsingCloudflare decides which way each toggle goes, so the view
 * model's copy is only a display value. ToggleDNS is exposed as a generated command, checks
 * permissions first and updates the bound property. ToggleDNSSettingsAsync switches the same way
 * without either step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using LantaVia.Utils;

namespace LantaVia.ViewModels;

public partial class SettingViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isUsingCloudflare;

    public SettingViewModel()
    {
        // Read once at construction, so later changes made outside this view model are not picked
        // up here.
        IsUsingCloudflare = DNSSettingsManager.IsUsingCloudflare;
    }

    [RelayCommand]
    public async Task ToggleDNS()
    {
        // Without the required permissions only an alert is shown, and no DNS change is attempted.
        if (!DNSSettingsManager.HasRequiredPermissions())
        {
            // Show permission request dialog or message
            await MainThread.InvokeOnMainThreadAsync(async () =>
                await Shell.Current.DisplayAlert(
                    "Information",
                    "Run as Administrator to toggle DNS settings",
                    "OK"
                )
            );
            return;
        }
        if (DNSSettingsManager.IsUsingCloudflare)
        {
            var result = await DNSSettingsManager.SetAutomaticDNSAsync();

            if (result.Success)
            {
                IsUsingCloudflare = false;
                // The alert is run through MainThread so it appears on the UI thread whichever
                // thread the awaited DNS call resumes on.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                    await Shell.Current.DisplayAlert(
                        "Information",
                        result.Message,
                        "OK"
                    )
                );
            }
            else
            {
                // On failure no alert is shown, and the bound value is re-read from the manager
                // rather than flipped.
                IsUsingCloudflare = DNSSettingsManager.IsUsingCloudflare; // Keep current state
            }
        }
        else
        {
            var result = await DNSSettingsManager.SetCloudflareDNSAsync();

            if (result.Success)
            {
                IsUsingCloudflare = true;
                await MainThread.InvokeOnMainThreadAsync(async () =>
                    await Shell.Current.DisplayAlert(
                        "Information",
                        result.Message,
                        "OK"
                    )
                );
            }
            else
            {
                IsUsingCloudflare = DNSSettingsManager.IsUsingCloudflare; // Keep current state
            }
        }
    }

    /// <summary>
    /// Successful switches show the manager's message, while failures are silent, and
    /// IsUsingCloudflare is left as it was.
    /// </summary>
    public async Task ToggleDNSSettingsAsync()
    {
        if (DNSSettingsManager.IsUsingCloudflare)
        {
            var result = await DNSSettingsManager.SetAutomaticDNSAsync();
            if (result.Success)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                    await Shell.Current.DisplayAlert(
                        "Information",
                        result.Message,
                        "OK"
                    )
                );
            }
        }
        else
        {
            var result = await DNSSettingsManager.SetCloudflareDNSAsync();
            if (result.Success)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                    await Shell.Current.DisplayAlert(
                        "Information",
                        result.Message,
                        "OK"
                    )
                );
            }
        }
    }
}
