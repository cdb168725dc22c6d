namespace LantaVia.Models;

/// <summary>
/// A visit log: who generated it, when, its category and how far its upload has gone.
/// </summary>
public class UserLog
{
    public string UserEmail { get; set; }
    public string LogGeneratedBy { get; set; }
    public string UserLogDetailId { get; set; }
    public int UserLogStatus { get; set; }
    public string ActionPerformedOn { get; set; }
    public string LogGenerateAt { get; set; }
    public int UserLogCategory { get; set; }
}

public enum LogStatus
{
    Pending,
    Active,
    Success
}

public enum LogCategory
{
    CourseVisit
}

/// <summary>
/// Asks for an upload address for a log's zip: a new zip or a changed one, a first upload or an
/// update.
/// </summary>
public class UploadZipRequest
{
    public bool ModifiedZip { get; set; }
    public bool IsUpdate { get; set; }
}
