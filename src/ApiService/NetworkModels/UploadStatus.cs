namespace LantaVia.ApiService.NetworkModels;

/// <summary>
/// The state of the answer copy being uploaded for mains practice.
/// </summary>
public enum FileUploadStatus
{
    None,
    Uploading,
    Success,
    Failed
}

/// <summary>
/// The state of the mains practice submission form.
/// </summary>
public enum FormSubmissionStatus
{
    None,
    Uploading,
    Success,
    Failed
}
