/*
 * A Windows service that keeps one program running in the active user's session and replaces that
 * program's executable when an update file appears. A worker thread runs one locked pass about
 * every 10 seconds. Each pass finds the active user, records that user, and starts the program in
 * their session if it is installed for them and not already running. A file watcher on the common
 * temp directory applies updates. It stops the loop, kills the program, swaps the executable, and
 * then calls OnStart again with the static restarted flag set, so start-up cleanup is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using tBreakWindowService.server;
using tBreakWpfApplication.client.util;

namespace tBreakWindowService {
    public class tBreakService : ServiceBase {
        public static String processName = UserUtil.PROCESS_NAME;
        private bool REQUIRE_UPDATE_LICENSE = false;
        /// <summary>
        /// Set by OnStop and checked by the worker loop at the top of each pass, so a stop request
        /// is noticed within about one sleep interval.
        /// </summary>
        private bool STOPPED = false;
        /// <summary>
        /// Static, so it keeps its value across the OnStop/OnStart pair used by an update. Only the
        /// update handler sets it true.
        /// </summary>
        private static bool restarted = false;

        private Thread workerThread;
        /// <summary>
        /// Maps a user name to the time it was recorded. Only the named-pipe bookkeeping reads or
        /// writes it, and every OnStart replaces it with an empty table.
        /// </summary>
        private static Hashtable STORED_PROCESS = new Hashtable();
        /// <summary>
        /// Read before the lock is taken, so a pass that finds another pass still running returns
        /// at once instead of waiting.
        /// </summary>
        private bool PROCESSING = false;

        private System.ComponentModel.IContainer components;
        private System.IO.FileSystemWatcher fileSystemWatcher;

        public tBreakService() {
            this.InitializeComponent();
        }

        protected override void OnStart(string[] args) {
            // This block runs only on the first start in the process. It clears the common console
            // file, prefixes console output with the user name and prunes the backup and cache
            // folders. A restart after an update skips all of this.
            if (!restarted) {//First start...
                //do house cleaning.
                FileConsole.CleanCommonFile();
                FileConsole.CONSOLE_FILE_PREFIX = System.Environment.UserName;
                String processPath = ServiceUtil.findExeFilePath(tBreakService.processName);
                // The program folder is everything before the last backslash, e.g. C:\App\x.exe
                // gives C:\App.
                String programPath = processPath.Substring(0, processPath.LastIndexOf(@"\"));
                String backupDir = programPath + @"\data\backup";
                String cacheDir = programPath + @"\data\cache";
                ServiceUtil.removeOldFiles(backupDir, null, 5);
                ServiceUtil.removeOldFiles(cacheDir, null, 5);
            }

            this.STOPPED = false;
            STORED_PROCESS = new Hashtable();
            this.PROCESSING = false;

            // The path and filter are set on every start. The Created handler checks the name
            // again itself.
            fileSystemWatcher.Path = Path.GetFullPath(AppDataUtil.getCommonTempDir());
            fileSystemWatcher.Filter = "*UPDATE*.DAT";
            try {
                // The loop checks STOPPED, runs one locked pass, then sleeps 10 seconds. It passes
                // null event args because no timer drives it.
                workerThread = new Thread(delegate () {
                    while (true) {
                        if (STOPPED) {
                            return;
                        }
                        tBREAKtimer_ElapsedLOCKED(this, null);
                        Thread.Sleep(10000);
                    }
                });
                workerThread.Start();
            }
            catch (Exception ex) {
                // This catches only failures to create or start the thread. Errors inside a pass
                // are caught in tBREAKtimer_ElapsedLOCKED.
                FileConsole.WriteLine("ERROR: " + ex.Message);
            }
        }

        protected override void OnStop() {
            // STOPPED is set before the abort, so the loop also ends at its next check.
            STOPPED = true;

            if (workerThread != null) {
                workerThread.Abort();
            }

            // Clean stuff
            Process[] procs = Process.GetProcessesByName(tBreakService.processName);
            // Every process with this name is killed, in every session, so its executable file is
            // not held open. Per-process errors, such as the process having already exited, are
            // ignored.
            foreach (Process proc in procs) {
                try {
                    if (!proc.HasExited) {
                        proc.Kill();
                    }
                }
                catch (Exception) {
                }
            }
        }

        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e) {
            try {
                String fileName = e.Name;
                String fullPath = e.FullPath;
                // The name check ignores case through ToUpper. For example, "APP_UPDATE.dat"
                // passes, while "update.dat.tmp" and "app.dat" are rejected.
                if (fileName.ToUpper().EndsWith(".LOG") ||
                    fileName.ToUpper().EndsWith(".TMP") ||
                    !fileName.ToUpper().Contains("UPDATE") ||
                    !fileName.ToUpper().EndsWith(".DAT")) {
                    return;
                }

                String tBreakPath = ServiceUtil.findExeFilePath(tBreakService.processName);
                String tBreakExeName = tBreakPath.Substring(tBreakPath.LastIndexOf(@"\") + 1);
                String programPath = tBreakPath.Substring(0, tBreakPath.LastIndexOf(@"\"));
                String backupDir = programPath + @"\data\backup";
                String cacheDir = programPath + @"\data\cache";
                if (!Directory.Exists(backupDir)) {
                    Directory.CreateDirectory(backupDir);
                }
                if (!Directory.Exists(cacheDir)) {
                    Directory.CreateDirectory(cacheDir);
                }

                // The cache copy of an applied update is stored under an encoded form of its file
                // name. If that file already exists, the same update name is not applied again.
                String backupBinFileName = CryptUtil.EncodeConstString(tBreakExeName);
                String backupBinFilePath = backupDir + @"\" + backupBinFileName;
                String updateBinFileName = CryptUtil.EncodeConstString(fileName);
                String updateBinFilePath = cacheDir + @"\" + updateBinFileName;
                
                if (!File.Exists(updateBinFilePath) &&
                    File.Exists(tBreakPath)) {
                    // Waits (5 minutes at most) for the writer to close the update, so the whole file is applied.
                    int retryAttempt = 300;
                    while (retryAttempt > 0) {
                        try {
                            // Opening the file for read with FileShare.Read succeeds only once no
                            // writer holds it. The code tries 300 times, one second apart. The
                            // last failure is rethrown to the outer catch, which logs it and
                            // leaves the executable untouched.
                            using (File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read)) { }
                            retryAttempt = 0;
                        }
                        catch (IOException) {
                            if (--retryAttempt == 0) throw;
                            Thread.Sleep(1000);
                        }
                    }
                    // The order matters. OnStop frees the executable, and the old backup is
                    // deleted so the move can take its name. The current executable becomes the
                    // backup, the update is copied into place and into the cache as a marker, and
                    // OnStart restarts the loop. If any of these steps throws, the later ones do
                    // not run, and the loop stays stopped until the service is started again.
                    OnStop();
                    File.Delete(backupBinFilePath);
                    File.Move(tBreakPath, backupBinFilePath);
                    File.Copy(fullPath, tBreakPath);
                    File.Copy(fullPath, updateBinFilePath);
                    restarted = true;
                    OnStart(null);
                    FileConsole.WriteLine(String.Format("fileSystemWatcher_Created - \n{0}\n{1}\n{2}\n{3}", tBreakExeName, backupBinFileName, fileName, updateBinFileName));
                }
            }
            catch (Exception ex) {
                FileConsole.WriteLine(String.Format("ERROR: fileSystemWatcher_Created - {0}", ex.Message));
            }
        }

        /// <summary>
        /// PROCESSING is set inside the lock and cleared after doWork even if doWork threw, because
        /// the catch here swallows the error. Log output is bracketed by BeginBlock and EndBlock.
        /// </summary>
        private void tBREAKtimer_ElapsedLOCKED(object sender, System.Timers.ElapsedEventArgs e) {
            if (PROCESSING) {
                return;
            }
            lock (this) {
                FileConsole.BeginBlock();
                FileConsole.WriteLine("\n=============<LOCK>==============");
                PROCESSING = true;
                try {
                    doWork();
                }
                catch (Exception ex) {
                    FileConsole.WriteLine("ERROR: " + ex.Message);
                }
                PROCESSING = false;
                FileConsole.WriteLine("=============</LOCK>=============\n");
                FileConsole.EndBlock();
            }
        }

        private void doWork() {
            ProcessStarter ps = new ProcessStarter();
            int activeSessionId = ps.activeUserSessionId;
            IntPtr userToken = ps.activeUserToken;
            // A zero token ends the pass with only a log line.
            if (userToken == IntPtr.Zero) {
                FileConsole.WriteLine("userToken=" + userToken + "!");
                return;
            }
            using (System.Security.Principal.WindowsIdentity userId = new System.Security.Principal.WindowsIdentity(userToken)) {
                // The service impersonates the user only long enough to read the user name and
                // logon SID as that user, then undoes it before any further work.
                System.Security.Principal.WindowsImpersonationContext tokenImpersonationContext = userId.Impersonate();
                String userName = userId.Name;
                String logonSID = UserUtil.getLogonSID();
                tokenImpersonationContext.Undo();
                // Passes whose token belongs to the SYSTEM account stop here, after impersonation
                // has been undone.
                if (userId.IsSystem) {
                    FileConsole.WriteLine("userId.IsSystem=" + userId.IsSystem + "!");
                    return;
                }
                // The active user is stored on every pass, but the program is started only if it
                // is installed for that user.
                UserUtil.systemStoreActiveUser(logonSID, userName, activeSessionId);
                bool isInstalled = UserUtil.systemIsInstalledForME(logonSID, userName);
                if (isInstalled) {
                    this.startProcessIfNotFound_Win32(ps, tBreakService.processName);
                }
            }
        }

        private void startProcessIfNotFound_Win32(ProcessStarter processStarter, String processName) {
            int sessionId = processStarter.activeUserSessionId;
            // Whether the program runs is decided by session id and process name. The executable
            // is located again on each start.
            bool is_process_started = ServiceUtil.isProcessStartedInUserSession(sessionId, processName);
            if (!is_process_started) {
                //Need to be found somewhere.
                String processPath = ServiceUtil.findExeFilePath(processName);
                processStarter.startProcess(processName, processPath);
            }
            else {
                //Done!
                FileConsole.WriteLine("sessionId=" + sessionId + " process is found!");
            }
        }



        /// <summary>
        /// This bookkeeping is pipe-based. On the first sighting of a user, it records them if the
        /// pipe answers, or starts the program and records them only if the start succeeded. On
        /// later sightings, it drops the user if the pipe stops answering, so the next call
        /// restarts the program.
        /// </summary>
        private void startProcessIfNotFound_NamedPipe(ProcessStarter processStarter, String processName, String userName) {
            String refKey = userName;
            FileConsole.WriteLine("refKey=" + refKey);
            bool is_process_started = isProcessStarted(refKey);
            if (!is_process_started) {
                bool is_process_valid = validateProcessALIVE(refKey);
                if (!is_process_valid) {
                    //Need to be revived.
                    String processPath = ServiceUtil.findExeFilePath(processName);
                    bool is_run_succeed = processStarter.startProcess(processName, processPath);
                    if (is_run_succeed) {
                        // Hashtable.Add throws on a duplicate key, but this branch runs only when
                        // the key is absent.
                        STORED_PROCESS.Add(refKey, DateTime.Now);
                    }
                }
                else {
                    STORED_PROCESS.Add(refKey, DateTime.Now);
                }
            }
            else {
                bool is_process_valid = validateProcessALIVE(refKey);
                if (!is_process_valid) {
                    //Need to be revived.
                    STORED_PROCESS.Remove(refKey);
                    FileConsole.WriteLine("refKey=" + refKey + " process is not valid!");
                }
                else {
                    //Done!
                    FileConsole.WriteLine("refKey=" + refKey + " process is still valid!");
                }
            }
        }

        private bool isProcessStarted(String refkey) {
            // Every stored entry is logged before the lookup.
            foreach (String storedKey in STORED_PROCESS.Keys) {
                FileConsole.WriteLine(String.Format("\tSTORED_PROCESS[{0}] = {1}", storedKey, STORED_PROCESS[storedKey]));
            }
            return STORED_PROCESS.ContainsKey(refkey);
        }

        private bool validateProcessALIVE(String refKey) {
            // The process counts as alive exactly when a read over the pipe for refKey succeeds.
            PipeClient pc = new PipeClient(refKey);
            return pc.runRead();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Created handler is wired once here. OnStart supplies the path and filter on each
        /// start.
        /// </summary>
        private void InitializeComponent() {
            this.fileSystemWatcher = new System.IO.FileSystemWatcher();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher)).BeginInit();
            // 
            // fileSystemWatcher
            // 
            this.fileSystemWatcher.EnableRaisingEvents = true;
            this.fileSystemWatcher.Created += new System.IO.FileSystemEventHandler(fileSystemWatcher_Created);
            // 
            // tBreakService
            // 
            this.ServiceName = "tBreakService";
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher)).EndInit();

        }
    }

}
