using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LantaVia.ApiService;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Constants;
using LantaVia.Utils;
using LantaVia.Views;

namespace LantaVia.ViewModels;

public partial class NoticeBoardViewModel : ObservableObject
{
    private readonly HomePageApiService homePageApiService;

    [ObservableProperty]
    public ObservableCollection<Announcements> announcementsData;

    public NoticeBoardViewModel(HomePageApiService homeApiService)
    {
        homePageApiService = homeApiService;
    }

    /// <summary>
    /// Decodes HTML entities (URL escapes and plus signs are kept, so the query stays as sent), and
    /// turns invisible space characters into spaces so the whitespace removal below also strips them.
    /// </summary>
    string SanitizeUrl(string rawUrl)
    {
        if (string.IsNullOrWhiteSpace(rawUrl)) return string.Empty;

        var decoded = System.Net.WebUtility.HtmlDecode(rawUrl)
            .Replace('\u00A0', ' ')   // &nbsp;
            .Replace('\u200B', ' ')   // zero width space
            .Replace('\uFEFF', ' ')   // BOM
            ;

        // Remove all whitespace (spaces, tabs, newlines)
        var cleaned = System.Text.RegularExpressions.Regex.Replace(decoded, @"\s+", "");

        // Every internal space is removed too, so a link that legitimately contains spaces will be
        // changed.
        return cleaned.Trim();
    }
    
    [RelayCommand]
    public async Task OpenUrlAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return;

        await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(SanitizeUrl(url) ?? "");
    }

    /// <summary>
    /// async void: the caller cannot await this method, and exceptions would go unobserved, so the
    /// catch is the only place failures are handled.
    /// </summary>
    public async void FetchAnnouncements()
    {
        try
        {
            var response = await homePageApiService.GetAnnouncementData();

            if (response.Status == Status.Success && response.Data != null)
            {
                // The collection is replaced only on success; on failure the previous
                // announcements stay on screen.
                AnnouncementsData = new ObservableCollection<Announcements>(response.Data.Announcements);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
