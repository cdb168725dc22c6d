/*
 * Data shapes exchanged with the API service: test listings, playback metadata, mirror speed
 * results, notifications, error reports and device registration. Classes deriving from
 * ObservableObject declare fields marked ObservableProperty. From these, the MVVM toolkit's source
 * generator creates public properties that raise change notifications, so views can bind to them
 * directly. The other classes are plain property bags, and Metadata maps its short JSON keys to
 * property names through JsonPropertyName.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels;

public partial class McqTestItem : ObservableObject
{
    /// <summary>
    /// The generator names each property by capitalising the field's first letter, so id becomes Id
    /// and course_item_id becomes Course_item_id.
    /// </summary>
    [ObservableProperty()]
    public string id;

    [ObservableProperty()]
    public string course_item_id;

    [ObservableProperty()]
    public string title;

    [ObservableProperty()]
    public string slug;

    [ObservableProperty()]
    public int questions_count;

    [ObservableProperty()]
    public int duration;

    [ObservableProperty()]
    public string publish_type;

    [ObservableProperty()]
    public string publish_date_time;

    [ObservableProperty()]
    public string expiry_date_time;

    /// <summary>
    /// Starts at -1 rather than null, so null appears only when it is assigned explicitly.
    /// </summary>
    [ObservableProperty()]
    public double? total_marks = -1;

    [ObservableProperty()]
    public string status;
}

public class Metadata
{
    [JsonPropertyName("metadata")]
    public string[] MetadataValue
    {
        get;
        set;
    }

    [JsonPropertyName("burl")]
    public string Burl
    {
        get;
        set;
    }

    [JsonPropertyName("hds")]
    public string Hds
    {
        get;
        set;
    }

    [JsonPropertyName("alternate_burl_list")]
    public string[] alternatteBurls
    {
        get;
        set;
    }

    [JsonPropertyName("all_encrypted_chunk_hash")]
    public string[] encyptedChunkHashes
    {
        get;
        set;
    }
}

/// <summary>
/// Results of a single probe; MirrorTestInfo holds a list of these in TestedUrls.
/// </summary>
public class MirrorTestResult
{
    public string Url { get; set; }
    public int Latency { get; set; }
    public int Duration { get; set; }
    public int Bytes { get; set; }
    public double Speed { get; set; }
}
/// <summary>
/// Summary of one mirror test run. BestUrl, BestLatency and BestSpeed are stored apart from
/// TestedUrls, and nothing here keeps them consistent with that list.
/// </summary>
public class MirrorTestInfo
{
    public string BestUrl { get; set; }
    public int BestLatency { get; set; }
    public double BestSpeed { get; set; }
    public string NetworkType { get; set; }
    public List<MirrorTestResult> TestedUrls { get; set; }
    public DateTime TestTimestamp { get; set; }
    public int TotalTestDuration { get; set; }
}

public partial class NotificationsModel : ObservableObject
{
    [ObservableProperty]
    public Notification[] notifications;
}

public partial class Notification : ObservableObject
{
    [ObservableProperty]
    public string id;

    [ObservableProperty]
    public string language;

    [ObservableProperty]
    public string title;

    [ObservableProperty]
    public string details;

    [ObservableProperty]
    public bool is_read;

    [ObservableProperty]
    public string published_on;

    [ObservableProperty]
    public string created_on;
}

public partial class RecordErrorModel : ObservableObject
{
    /// <summary>
    /// Unlike the other observable models, these fields are private and nullable, so only the
    /// generated properties Mobile, Description, Error and Data are visible outside.
    /// </summary>
    [ObservableProperty]
    private string? mobile;

    [ObservableProperty]
    private string? description;

    [ObservableProperty]
    private string? error;

    [ObservableProperty]
    private string? data;
}

/// <summary>
/// The explicit init properties take the constructor parameters' values, so a new instance starts
/// with the names passed in, and a with-expression can replace either one.
/// </summary>
public record class RegisterDeviceModel(string device_name, string device_id)
{
    public string device_name { get; init; } = device_name;
    public string device_id { get; init; } = device_id;
} 

/// <summary>
/// The flags a device change sets; a flag left null is not sent.
/// </summary>
public record class UpdateDeviceInfo(bool? Is_active = null, bool? Is_registered = null);

/// <summary>
/// A change to one device: its id, the name of the flag changed (type), the new flags and the
/// caller's key. Only the id and the flags reach the server.
/// </summary>
public record class ModifyDevice(string DeviceId, string type, UpdateDeviceInfo Info, string key);

public class RegisteredDevicesList
{
    public Device[] devices {  get; set; }
}

public class Device
{
    public string id { get; set; }
    public string user_id { get; set; }
    public string user_agent { get; set; }
    public string device_name { get; set; }
    public string device_id { get; set; }
    /// <summary>
    /// With System.Text.Json an object-typed property receives a JsonElement, so callers must
    /// inspect it to read whatever shape the server sent.
    /// </summary>
    public object comment { get; set; }
    public bool is_active { get; set; }
    /// <summary>
    /// Parsed as DateTime, so the JSON value must be in a format the serializer accepts, or
    /// deserializing the whole list fails.
    /// </summary>
    public DateTime created_on { get; set; }
    public DateTime updated_on { get; set; }
}

public class RequestExtentionReason
{
    public string reason {  get; set; }
}
