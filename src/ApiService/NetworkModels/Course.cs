/*
 * Holds a course's text, start and expiry times and tabs; the toolkit generates a change-notifying
 * property for each annotated field, so the class must stay partial.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels;

public partial class Course : ObservableObject
{
    [ObservableProperty]
    public string id;

    [ObservableProperty]
    public string title;

    [ObservableProperty]
    public string details;

    [ObservableProperty]
    public string pricing_model;

    [ObservableProperty]
    public DateTime start_date_time;

    [ObservableProperty]
    public DateTime expiry_date_time;

    [ObservableProperty]
    public DateTime? created_on;

    [ObservableProperty]
    public bool? expiry_extend_request_allowed;

    /// <summary>
    /// Replacing the whole collection raises a property notification; tabs added or removed later
    /// are reported by the collection itself.
    /// </summary>
    [ObservableProperty]
    public ObservableCollection<TabModel> tab_list;

    public Course() { }
}
