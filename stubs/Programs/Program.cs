// Stands in for the outside programs LantaVia starts on Windows: the video player (Player/<PLAYER_NAME>.exe),
// the PDF viewer (PdfViewer/<VIEWER_NAME>.exe), the live-class app (LiveClasses/<LIVE_CLASS_NAME>.exe) and
// explorer.exe. The ".exe" files are bash launchers written by Programs.targets:
//   exec -a <name> dotnet Programs.dll <role> <name> <pipe|-> [args...]
// viewer, player, liveclass: take the process name the app looks for (Process.GetProcessesByName), connect to
// the app's named pipe (the app is the server; on Linux .NET pipes are Unix sockets), print what it sends, and
// keep running, so the app's "already running" and "close child processes" paths find it, until killed or
// until the host process (env LANTAVIA_HOST_PID) ends.
// explorer: starts the program it is given (the app opens the viewer as `explorer.exe <viewer path>`) and
// waits for it to end, or prints the file, folder or address it was asked to open and ends.
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: Programs <viewer|player|liveclass|explorer> <process name> <pipe|-> [args...]");
    return 2;
}
var (role, name, pipe, rest) = (args[0], args[1], args[2], args[3..]);
try { prctl(15 /* PR_SET_NAME */, name, 0, 0, 0); } catch (Exception) { } // the kernel keeps 15 chars; .NET reads the rest from argv[0]
void Say(string s) => Console.WriteLine($"[{name}] {s}");

if (role == "explorer")
{
    var target = string.Join(" ", rest).Trim();
    if (target.StartsWith("/select,")) Say("show in folder: " + target[8..].Trim('"'));
    else if (File.Exists(target) && (OperatingSystem.IsWindows() || (File.GetUnixFileMode(target) & UnixFileMode.UserExecute) != 0))
    {
        var p = Process.Start(new ProcessStartInfo(target) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(target) });
        Say($"started {target} (pid {p?.Id})");
        p?.WaitForExit(); // unlike Windows' explorer, stays to reap it, so a killed viewer is gone at once (no zombie)
    }
    else Say("open: " + target);
    return 0;
}

Say($"started as the {role} stand-in{(rest.Length > 0 ? ", arguments: " + string.Join(" ", rest) : "")}");
if (pipe != "-")
{
    try
    {
        using var client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut);
        client.Connect(30_000);
        using var reader = new StreamReader(client);
        while (reader.ReadLine() is { } line)
        {
            Say($"received on pipe '{pipe}': {line}");
            if (role == "viewer" && line.Split('#', 2) is [var file, var title])
                Say($"would show '{title}' from {file} ({(File.Exists(file) ? "file exists" : "file missing")})");
            if (role == "liveclass")
                Say("fields: " + string.Join(" | ", line.Split("|#|#|").Select((f, i) => $"{i}={f}")));
        }
    }
    catch (Exception ex) { Say($"pipe '{pipe}': {ex.GetType().Name}: {ex.Message}"); }
}
var host = int.TryParse(Environment.GetEnvironmentVariable("LANTAVIA_HOST_PID"), out var h) ? h : 0;
while (host == 0 || Directory.Exists($"/proc/{host}")) Thread.Sleep(1000);
Say("host process ended; closing");
return 0;

[DllImport("libc", SetLastError = true)]
static extern int prctl(int option, string arg2, long arg3, long arg4, long arg5);
