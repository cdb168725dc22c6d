using System.Diagnostics;
using LantaVia.Constants;

namespace LantaVia.Utils
{
    public class GenericUtils
    {
        /// <summary>
        /// Where the app writes its log files, and the app's own data folder.
        /// </summary>
        public static string BaseLogsDirPath => FileSystem.Current.AppDataDirectory;
        public static string MainAppDir => FileSystem.Current.AppDataDirectory;

        /// <summary>
        /// Kills every viewer and player process, but only the first live-class process whose name
        /// contains the constant. A viewer or player that cannot be killed is reported and the rest
        /// are still killed.
        /// </summary>
        public static void CloseChildProcesses()
        {
            try {
                Process[] viewerProcesses = Process.GetProcessesByName(AppConstants.VIEWER_NAME);
                if(viewerProcesses.Length > 0){
                    foreach(Process process in viewerProcesses){
                        try { process.Kill(); } catch (Exception ex) { Console.Write(ex.Message); }
                    }
                }
                Process[] playerProcesses = Process.GetProcessesByName(AppConstants.PLAYER_NAME);
                if(playerProcesses.Length > 0)
                {
                    foreach (Process process in playerProcesses){
                        try { process.Kill(); } catch (Exception ex) { Console.Write(ex.Message); }
                    }
                }
                var processes = Process.GetProcesses();
                var liveClassLaunchers = processes.Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
                if(liveClassLaunchers.Length > 0)
                {
                    liveClassLaunchers.First().Kill();
                }
            }catch(Exception e)
            {
                Console.Write(e.Message);
            }
        }
    }
}
