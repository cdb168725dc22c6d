/*
 * Holds live class entries whose fields get generated change-notifying properties such as Id. Two
 * LiveClass objects count as equal when their Id values match, whatever their other fields hold.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using LantaVia.Converters;

namespace LantaVia.ApiService.NetworkModels
{
    public partial class LiveClassList : ObservableObject
    {
        [ObservableProperty]
        public List<LiveClass> live_class_list;
    }

    public partial class LiveClass : ObservableObject, IHasDateRange
    {
        [ObservableProperty]
        public  bool ext_live_class;
        [ObservableProperty]
        public  string id;
        [ObservableProperty]
        public  string title;
        [ObservableProperty]
        public  string details;
        [ObservableProperty]
        public  DateTime? start_date_time;
        [ObservableProperty]
        public  DateTime? expiry_date_time;
        [ObservableProperty]
        public  string? subject_name;
        [ObservableProperty]
        public  string? teacher_name;

        // Equality based on ID only
        public override bool Equals(object? obj)
        {
            var other = obj as LiveClass;
            // Entries whose Id is null also compare equal, since string.Equals treats two nulls as
            // equal.
            return other != null && string.Equals(Id, other.Id);
        }

        public override int GetHashCode()
        {
            // Hashing only Id, with 0 for null, keeps hashes in step with Equals, so sets treat
            // same-Id entries as duplicates.
            return Id?.GetHashCode() ?? 0;
        }
    }
}
