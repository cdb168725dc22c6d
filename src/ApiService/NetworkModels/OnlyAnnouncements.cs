/*
 * Holds an announcements array that starts empty, not null, so callers can loop without checking.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class OnlyAnnouncements : ObservableObject
    {
        [ObservableProperty]
        public Announcements[] announcements = Array.Empty<Announcements>();
    }
}
