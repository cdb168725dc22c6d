// Stands in for the Windows host (src/WinUI): `dotnet run --project stubs/Host` starts LantaVia here, headless, and
// reads commands from stdin, or runs the commands given as arguments (one an argument) and quits.
using LantaVia.Host;

const string Help = """
    show                    the page: elements, list rows, popups
    type <name> <text>      type into an entry (or pick in a picker/tabs)
    tap [row#] <name|text>  tap an element (in a list row); tap <row#>: the row
    goto <route> | back     navigate (back also closes a popup)
    answer <text>           answer a dialog (yes/no, button or its number, text)
    pick [path]             answer the file dialog (no path: cancel)
    wait <ms|text>          wait, or until `show` has text (10 s)
    dialogs | quit
    """;

HeadlessApp.Interactive = true;
CatchingContext.Run(() => _app = HeadlessApp.Start(LantaVia.MauiProgram.CreateMauiApp));
if (_app is not { } app) return 1;
Console.WriteLine($"[host] LantaVia started, data in {app.DataDir}. `help` lists the commands.");
var echo = args.Length > 0 || Console.IsInputRedirected;
foreach (var line in args.Length > 0 ? args : Lines())
    if (!Run(line.Trim())) break;
app.Dispose();
Console.WriteLine("[host] bye");
return 0;

IEnumerable<string> Lines()
{
    while (true)
    {
        if (!echo) Console.Write("> ");
        if (Console.ReadLine() is not { } line) yield break;
        yield return line;
    }
}

bool Run(string line)
{
    if (line.Length == 0 || line.StartsWith('#')) return true;
    if (echo) Console.WriteLine("> " + line);
    var w = line.Split(' ', 2);
    var (cmd, rest) = (w[0].ToLowerInvariant(), w.Length > 1 ? w[1].Trim() : "");
    string? result = null;
    try
    {
        switch (cmd)
        {
            case "quit" or "exit": return false;
            case "help": result = Help; break;
            case "show": result = app.Show(); break;
            case "dialogs": result = string.Join("\n", app.Dialogs.Log); break;
            case "answer": result = app.Dialogs.Answer(rest) ? "answered" : "no dialog open; kept for the next one"; break;
            case "pick":
                result = app.FilePicks.IsWaiting ? "picked" : "no file dialog open; kept for the next one";
                app.FilePicks.Pick(rest.Length > 0 ? Path.GetFullPath(rest) : null);
                Thread.Sleep(150);
                break;
            case "type" or "tap":
                var r = rest.Split(' ', 2);
                var (row, what) = int.TryParse(r[0], out var n) ? (n, r.Length > 1 ? r[1] : "") : (0, rest);
                var t = what.Split(' ', 2);
                Await(() => { result = cmd == "tap" ? app.Tap(what, row) : app.Type(t[0], t.Length > 1 ? t[1] : "", row); return Task.CompletedTask; });
                Thread.Sleep(150); // lets the handler's work move on before the next command
                break;
            case "goto": Await(() => app.GoTo(rest)); result = $"at {app.Shell.CurrentState?.Location}"; break;
            case "back": Await(async () => result = await app.Back() ? $"back, at {app.Shell.CurrentState?.Location}" : "nothing to go back to"); break;
            case "wait":
                if (int.TryParse(rest, out var ms)) { Thread.Sleep(ms); break; }
                var until = DateTime.UtcNow.AddSeconds(10);
                while (!app.Show().Contains(rest, StringComparison.OrdinalIgnoreCase) && DateTime.UtcNow < until) Thread.Sleep(100);
                result = DateTime.UtcNow < until ? $"seen '{rest}'" : $"not seen '{rest}' in 10 s";
                break;
            default: result = $"unknown command '{cmd}'; try help"; break;
        }
    }
    catch (Exception ex) { result = "error: " + (ex.InnerException ?? ex).Message; }
    if (result != null) Console.WriteLine(result.TrimEnd());
    return true;
}

// Runs a command's work on the thread pool under CatchingContext (so async void handlers report, not crash) and
// waits for it, 10 s at most, or only until the app waits on the file dialog, which `pick` answers.
void Await(Func<Task> f)
{
    var t = Task.Run(() =>
    {
        SynchronizationContext.SetSynchronizationContext(CatchingContext.Instance);
        try { return f(); } finally { SynchronizationContext.SetSynchronizationContext(null); }
    });
    var until = DateTime.UtcNow.AddSeconds(10);
    while (!t.IsCompleted && !app.FilePicks.IsWaiting && DateTime.UtcNow < until) Thread.Sleep(20);
    if (t.IsCompleted) t.GetAwaiter().GetResult();
    else if (!app.FilePicks.IsWaiting) Console.WriteLine("(still going after 10 s)");
}

partial class Program { static HeadlessApp? _app; }
