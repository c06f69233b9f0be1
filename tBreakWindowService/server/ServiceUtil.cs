using System;
using System.Diagnostics;
using System.IO;

namespace tBreakWindowService.server
{
    public class ServiceUtil
    {
        /// <summary>
        /// The app's exe lies beside the service's own; callers cut the path at its last backslash.
        /// </summary>
        public static String findExeFilePath(String processName)
        {
            return Path.GetDirectoryName(typeof(ServiceUtil).Assembly.Location) + @"\" + processName + ".exe";
        }

        /// <summary>
        /// Deletes the files in dir (those that fit filter, all for null) last written more than
        /// days ago. A missing dir has nothing to delete.
        /// </summary>
        public static void removeOldFiles(String dir, String filter, int days)
        {
            if (!Directory.Exists(dir)) return;
            DateTime limit = DateTime.Now.AddDays(-days);
            foreach (String file in Directory.GetFiles(dir, filter ?? "*"))
            {
                if (File.GetLastWriteTime(file) < limit) File.Delete(file);
            }
        }

        public static bool isProcessStartedInUserSession(int sessionId, String processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.SessionId == sessionId) return true;
            }
            return false;
        }
    }
}
