// Stand-in for the NuGet package "WindowsAPICodePack" (namespace as LantaVia uses it):
// CommonOpenFileDialog with the members LantaVia calls. Own addition for the headless Host: the
// static Answer hook picks the file; no hook, null, or a path that does not exist means Cancel.
namespace WindowsAPICodePack.Dialogs;

public enum CommonFileDialogResult { None, Ok, Cancel }

public class CommonFileDialogFilter
{
    public CommonFileDialogFilter(string displayName, string extensionList)
    {
        DisplayName = displayName;
        Extensions = extensionList.Split(',', ';').Select(x => x.Trim().TrimStart('*', '.')).Where(x => x.Length > 0).ToArray();
    }
    public string DisplayName { get; }
    /// <summary>Extensions without "*." (e.g. "pdf").</summary>
    public IReadOnlyList<string> Extensions { get; }
}

public class CommonOpenFileDialog : IDisposable
{
    /// <summary>Console hook (stand-in's own): returns the chosen path, or null to cancel.</summary>
    public static Func<CommonOpenFileDialog, string?>? Answer { get; set; }

    string? _fileName;

    public bool Multiselect { get; set; }
    public bool IsFolderPicker { get; set; }
    public List<CommonFileDialogFilter> Filters { get; } = new();

    /// <summary>The chosen path; only valid after ShowDialog returned Ok.</summary>
    public string FileName => _fileName ?? throw new InvalidOperationException("No file was chosen.");

    public CommonFileDialogResult ShowDialog()
    {
        _fileName = null;
        var path = Answer?.Invoke(this);
        if (string.IsNullOrEmpty(path) || !(IsFolderPicker ? Directory.Exists(path) : File.Exists(path)))
            return CommonFileDialogResult.Cancel;
        _fileName = Path.GetFullPath(path);
        return CommonFileDialogResult.Ok;
    }

    public void Dispose() => _fileName = null;
}
