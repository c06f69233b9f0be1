/*
 * Static helpers that read Windows identity, registry, process and input-timing information for a
 * desktop client. The logon name, the SID and the stored active user are cached in static fields
 * for the life of the process. Until systemStoreActiveUser has run, isServiceStarted is false and
 * isActiveUser reports true without reading the SYSTEM XmlDB. Install ownership comes from the
 * InstalledUser values in an HKLM service key and from a UserMachineHive value in the app key, and
 * together they decide systemIsAuthorized. isLOCKED combines several lock signals, and the two
 * rundll32 count methods must be called in before-then-after order.
 */
using System;
using System.Text;
using System.Collections;
using Microsoft.Win32;
using System.Management;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Runtime.InteropServices;
using tBreakWpfApplication.client.ui;

namespace tBreakWpfApplication.client.util
{
    public class UserUtil
    {
        /// <summary>
        /// Set only by systemStoreActiveUser. Being non-null is what isServiceStarted tests, and it
        /// lets repeated stores of the same name skip the database.
        /// </summary>
        private static string _cachedActiveUser = null;
        /// <summary>
        /// Filled on the first call and never cleared.
        /// </summary>
        private static string _cachedLogonName = null;
        /// <summary>
        /// A null SID result leaves this null, so the WMI lookup runs again on the next call.
        /// </summary>
        private static string _cachedLogonSID  = null;
        /// <summary>
        /// These settings are read once, when the class is first initialized.
        /// </summary>
        public static string PROCESS_NAME = tBreakWpfApplication.Properties.Settings.Default.PROCESS_NAME;
        public static string   INSTALLED_SERVICE_URL = tBreakWpfApplication.Properties.Settings.Default.SERVICE_URL;
        public static string   INSTALLED_DISPLAY_NAME = tBreakWpfApplication.Properties.Settings.Default.APP_TITLE;
        public static string   INSTALLED_APP_KEY      = tBreakWpfApplication.Properties.Settings.Default.INSTALLED_APP_KEY;
        public static string   INSTALLED_SERVICE_KEY  = tBreakWpfApplication.Properties.Settings.Default.INSTALLED_SERVICE_KEY;
        
        public static void beep()
        {
            System.Console.Beep();
        }
 

        /// <summary>
        /// Rounds number to the nearest multiple of scale, and an exact half rounds up. With scale
        /// 5: 17 leaves remainder 2, which is below 2.5, giving 15; 18 leaves 3, giving 18 + 2 =
        /// 20. The remainder keeps the dividend's sign, so -7 gives -2 and rounds to -5. A scale of
        /// 0 makes the remainder NaN, and the result is then NaN.
        /// </summary>
        public static double scaleNumber(double number, double scale)
        {
            double remainder = number % scale;
            if (remainder >= scale / 2)
            {
                // round up
                number = number + (scale - remainder);
            }
            else
            {
                number = number - remainder;
            }
            return number;
        }
  
        /// <summary>
        /// Returns the first run of linenum consecutive non-empty lines, each kept with its
        /// trailing newline, or the whole text if no such run exists. For "a\nb\nc\n" and 2 the
        /// result is "a\nb\n". An empty line breaks a run, so "a\n\nb\nc\n" with 2 gives "b\nc\n".
        /// A linenum of 0 matches the empty string and returns it.
        /// </summary>
        public static  string  shorten(String text, int linenum)
        {
           Regex re = new Regex("(([^\\n]+\\n){" + linenum + "})");
           Match m = re.Match(text);
           if (m.Success)
           {
              return m.Groups[0].Value;
           }
           else
           {
              return text;
           }
        }
        /// <summary>
        /// "C:\app\log.txt" gives "C:\app". A path with no backslash makes LastIndexOf return -1,
        /// and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        public static String getDirectory(String file)
        {
           return file.Substring( 0, file.LastIndexOf( "\\"));
        }
         
        /// <summary>
        /// Stores userName as the active user in the SYSTEM XmlDB, creating an entry with the SID
        /// and session id when getUser finds none. A name equal to the cached one skips the
        /// database entirely, so only a change of user is written.
        /// </summary>
        public static void systemStoreActiveUser(string userSID, string userName, int sessId)
        {
            if (_cachedActiveUser == null || !userName.Equals(_cachedActiveUser))
            {
                XmlDB db = XmlDB.newInstance("SYSTEM");
                if (db.getUser(userName) == null)
                {
                    db.createUser(userSID, userName, sessId);
                }
                db.setActiveUser(userName);
                _cachedActiveUser = userName;
            }
        }

        /// <summary>
        /// After a store has happened, it refreshes the database and compares the logon name with
        /// the stored active user using case-sensitive ordinal equality, so "PC\Alice" and
        /// "PC\alice" differ.
        /// </summary>
        public static bool isActiveUser()
        {
           if (!isServiceStarted())
           {
               return true;
           }
           XmlDB db         = XmlDB.newInstance("SYSTEM");
           db.refresh();
           string userName   = UserUtil.getLogonUserName();
           string activeUser = db.getActiveUser();
           if (userName.Equals(activeUser))
           {
               return true;
           }
           else
           {
               return false;
           }
        }

        /// <summary>
        /// Nothing resets the cached name, so once this is true it stays true.
        /// </summary>
        public static bool isServiceStarted()
        {
            return (_cachedActiveUser != null);
        }

        /// <summary>
        /// An HKLM install (UserMachineHive present) requires the built-in Administrators role.
        /// Otherwise the logon name must equal the InstalledUserName stored in the service key.
        /// </summary>
        public static bool systemIsAuthorized()
        {
            bool isSoftwareInstalledHKLM = systemIsSoftwareInstalledHKLM();
            if (isSoftwareInstalledHKLM)
            {
                return isLogonAdmin();
            }
            else
            {
                return systemIsInstaller(getLogonUserName());
            }
        }

        public static bool isLogonAdmin()
        {
            WindowsIdentity wid = WindowsIdentity.GetCurrent();
            WindowsPrincipal wp = new WindowsPrincipal(wid);
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }

         public static string getLogonUserName()
         {
            if (_cachedLogonName == null)
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                _cachedLogonName = user.Name;
            }
              return _cachedLogonName;
         }
         /// <summary>
         /// The name is split at its first backslash, so "PC1\alice" becomes domain "PC1" and user
         /// "alice". These form the key of a WMI Win32_UserAccount instance whose SID property is
         /// read. A name without a backslash makes IndexOfAny return -1, and the first Substring
         /// throws.
         /// </summary>
         public static string getLogonSID()
         {
            if (_cachedLogonSID == null)
            {
                string userDomain = "\\";
                string currentUser = getLogonUserName();
                int userDomainIndex = currentUser.IndexOfAny(userDomain.ToCharArray());

                string domain = currentUser.Substring(0, userDomainIndex);
                string user = currentUser.Substring(userDomainIndex + 1, currentUser.Length - userDomainIndex - 1);
                string instancePath = string.Format(@"ROOT\CIMV2:Win32_UserAccount.Domain=""{0}"",Name=""{1}""", domain, user);

                System.Management.ManagementPath path = new System.Management.ManagementPath(instancePath);
                System.Management.ManagementObject userAccount = new System.Management.ManagementObject(path);

                string sid = userAccount["SID"] as string;
                userAccount.Dispose();
                _cachedLogonSID = sid;
             }
             return _cachedLogonSID;
         }

        /// <summary>
        /// The current process is excluded by id, and processes whose HasExited check throws are
        /// skipped. isLOCKED passes "LogonUI", so any running LogonUI counts.
        /// </summary>
        public static bool duplicatedProcess(string processName)
        {
            int myid = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    if (!process.HasExited && myid != process.Id)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first listed live process with this name, or null; the returned Process is
        /// not disposed here.
        /// </summary>
        public static  Process getProcess(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    if (!process.HasExited)
                    {
                        return process;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        
        /// <summary>
        /// When waitTime is positive, the calling thread sleeps for waitTime seconds; the method
        /// never waits for the process to exit. It returns true whenever Process.Start gave back a
        /// Process, whose handle is disposed while the program keeps running. A failure to start
        /// surfaces as an exception from Process.Start rather than as false.
        /// </summary>
        public static bool runCommand(string filename, string arguments, int waitTime)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = filename;
            if (arguments != null)
            {
                psi.Arguments = arguments;
            }
            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process p = Process.Start(psi);
            
            if (waitTime > 0)
            {
                Thread.Sleep(waitTime * 1000);
            }
            if (p != null)
            {
                p.Dispose();
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// The buffer holds the reported length plus one for the terminating null. The method
        /// returns null when no process matches or nothing was copied, and an empty title counts as
        /// nothing copied.
        /// </summary>
        public static String getWindowTitle(string processName)
        {
            Process process = getProcess(processName);
            if (process != null)
            {
                IntPtr hWnd = process.MainWindowHandle;
                int textLen = Win32Util.GetWindowTextLength(hWnd);
                StringBuilder text = new StringBuilder(textLen + 1);
                int copied = Win32Util.GetWindowText(hWnd, text, text.Capacity);
                if (copied > 0)
                {
                    return text.ToString();
                }
            }
            return null;
        }
        
        public static void GetEnvironmentVariables()
        {
            FileConsole.WriteLine("GetEnvironmentVariables: ");
            System.Collections.IDictionary environmentVariables = Environment.GetEnvironmentVariables();
            foreach (System.Collections.DictionaryEntry de in environmentVariables)
            {
                FileConsole.WriteLine("\t{0} = {1}", de.Key, de.Value);
            }
        }

        /// <summary>
        /// A missing key or value leaves uName null, which makes the comparison false.
        /// </summary>
        public static bool systemIsInstaller(string userName)
        {
            string userSID = null;
            string uName = null;
            systemGetInstalledUser(out userSID, out uName);
            return userName.Equals(uName);
        }
        /// <summary>
        /// userSID is not consulted. The stored name "EVERYONE", which systemSetInstalledUser
        /// writes for an HKLM install, admits any user.
        /// </summary>
        public static bool systemIsInstalledForME(string userSID, string userName)
        {
            string installedSID = null;
            string installedName = null;
            systemGetInstalledUser(out installedSID, out installedName);
            if ("EVERYONE".Equals(installedName) || userName.Equals(installedName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Returns true whenever the service key opens, even if both values are absent; that case
        /// is only logged. It returns false when the key is missing or anything throws. A
        /// non-string value fails its cast and lands in the catch, possibly after userSID was
        /// already set.
        /// </summary>
        public static bool systemGetInstalledUser(out string userSID, out string uName)
        {
            userSID = null;
            uName = null;
            try
            {
                // Opened read-only, so users without write access read the values too.
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey (@"SYSTEM\CurrentControlSet\services\" + INSTALLED_SERVICE_KEY))
                if (regkey != null)
                {
                   if (regkey.GetValue("InstalledUserSID") != null)
                   {
                       userSID = (string)regkey.GetValue("InstalledUserSID");
                   }
                   if (regkey.GetValue("InstalledUserName") != null)
                   {
                       uName = (string)regkey.GetValue("InstalledUserName");
                   }
                   if (userSID == null && uName == null)
                   {
                       FileConsole.WriteLine("ERROR: userSID == null && uName == null");
                   }
                   return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Both branches mark the install "MULTI-USERS". An HKLM install stores "EVERYONE" as both
        /// SID and name, otherwise the given user is stored. The key is opened writable, so lacking
        /// write access to HKLM throws uncaught, and a missing key writes nothing.
        /// </summary>
        public static void systemSetInstalledUser(string userSID, string userName)
        {
            bool isHKLM = systemIsSoftwareInstalledHKLM();
            if (isHKLM)
            {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + INSTALLED_SERVICE_KEY, true))
                if (regkey != null)
                {
                     regkey.SetValue("InstalledType", "MULTI-USERS");
                     regkey.SetValue("InstalledUserSID", "EVERYONE");
                     regkey.SetValue("InstalledUserName", "EVERYONE");
                }     
            }
            else
            {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + INSTALLED_SERVICE_KEY, true))
                if (regkey != null)
                {
                    regkey.SetValue("InstalledType", "MULTI-USERS");
                    regkey.SetValue("InstalledUserSID", userSID);
                    regkey.SetValue("InstalledUserName", userName);
                }
            }
        }

        /// <summary>
        /// Probes the Wow6432Node path first, then the native path, and returns true at the first
        /// key that has a value named UserMachineHive; the value's data is ignored. A missing key
        /// makes OpenSubKey return null and GetValueNames throw, and the catch then moves on to the
        /// next path.
        /// </summary>
        public static bool systemIsSoftwareInstalledHKLM()
        {
            String[] rks = new String[]{
                              @"SOFTWARE\Wow6432Node\" + INSTALLED_APP_KEY,
                              @"SOFTWARE\" + INSTALLED_APP_KEY
                            };
            RegistryKey rk = null;
            foreach (String rkName in rks)
            {
                try
                {
                    using (rk = Registry.LocalMachine.OpenSubKey(rkName))
                    foreach (string valueName in rk.GetValueNames())
                    {
                        if ("UserMachineHive".Equals(valueName))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Same probe under HKEY_CURRENT_USER. Because the keys are opened writable, a key the user
        /// cannot write also counts as absent.
        /// </summary>
        public static bool isSoftwareInstalledHKCU()
        {
            String[] rks = new String[]{
                              @"SOFTWARE\Wow6432Node\" + INSTALLED_APP_KEY,
                              @"SOFTWARE\" + INSTALLED_APP_KEY
                            };
            RegistryKey rk = null;
            foreach (String rkName in rks)
            {
                try
                {
                    using (rk = Registry.CurrentUser.OpenSubKey(rkName, true))
                    foreach (string valueName in rk.GetValueNames())
                    {
                        if ("UserMachineHive".Equals(valueName))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// PROCESSOR_ARCHITEW6432 is set only for a 32-bit process under WOW64, so a 64-bit process
        /// and a 32-bit one on x64 both give true. Only "AMD64" matches.
        /// </summary>
        public static bool isPROCESSOR_ARCHITEW64()
        {
            string processArch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            string processArchW6432 = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            if (processArchW6432 == null)
            {
                processArchW6432 = "";
            }
            return (processArch.ToUpper().Equals("AMD64") || processArchW6432.ToUpper().Equals("AMD64"));
        }
        public static void printRunKey()
        {
            string[] rks = new string[]{
                               @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce",
                               @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run",
                               @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                               @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"
                              };
            printKey(rks);
        }
        public static void printUninstallKey()
        {
            string[] rks = new string[]{
                               @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                               @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                              };
            printKey(rks);
        }

        /// <summary>
        /// For each path, HKLM first and then HKCU, it logs the key name and each value as "name:
        /// data", with the name padded to eight characters. A missing key throws at rk.ToString.
        /// Any error is logged, ends that key, and the next path follows.
        /// </summary>
        private static void printKey(string[] rks)
        {
            RegistryKey rk = null;
            foreach (String rkName in rks)
            {
                try
                {
                    rk = Registry.LocalMachine.OpenSubKey(rkName);
                    FileConsole.WriteLine(rk.ToString());
                    foreach (string valueName in rk.GetValueNames())
                    {
                        FileConsole.WriteLine("{0,-8}: {1}\n", valueName, rk.GetValue(valueName).ToString());
                    }
                }
                catch (Exception e)
                {
                   FileConsole.WriteLine(e.Message);
                }
            }
            foreach (String rkName in rks)
            {
                try
                {
                    rk = Registry.CurrentUser.OpenSubKey(rkName, true);
                    FileConsole.WriteLine(rk.ToString());
                    foreach (string valueName in rk.GetValueNames())
                    {
                        FileConsole.WriteLine("{0,-8}: {1}\n", valueName, rk.GetValue(valueName).ToString());
                    }
                }
                catch (Exception e)
                {
                    FileConsole.WriteLine(e.Message);
                }
            }
        }
        
        /// <summary>
        /// Scans the HKLM Uninstall subkeys, using the Wow6432Node path on a 64-bit system, for a
        /// DisplayName that contains appname, compared case-sensitively. Each match replaces the
        /// table, so the last matching subkey wins. Null means there was no match or no key.
        /// </summary>
        public static Hashtable systemGetInstalledSoftware(string appname)
        {
            Hashtable values = null;
            string keyName = null;
            if (UserUtil.isPROCESSOR_ARCHITEW64())
            {
                keyName = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            }
            else
            {
                keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            }
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyName))
            {
                if (rk != null)
                {
                    foreach (string subKeyName in rk.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = rk.OpenSubKey(subKeyName))
                        {
                            try
                            {
                                string displayName = null;
                                if (subKey.GetValue("DisplayName") != null)
                                {
                                    displayName = subKey.GetValue("DisplayName").ToString();
                                    if (displayName.Contains(appname))
                                    {
                                        values = new Hashtable();
                                        // Added first, so a subkey value with the same name is
                                        // skipped by the ContainsKey check.
                                        values.Add("RegistryKeyLocation", subKey.ToString());
                                        foreach (string valueName in subKey.GetValueNames())
                                        {
                                            if (!values.ContainsKey(valueName))
                                            {
                                                values.Add(valueName, subKey.GetValue(valueName).ToString());
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // The error is logged and the scan continues; a match interrupted
                                // here keeps whatever values were gathered so far.
                                FileConsole.WriteLine(e.Message);
                            }
                        }
                    }
                }
            }
            return values;
        }

        //<
        //<     SLEEP CHECKING
        //<
        private static int _rundll32COUNT = 0;

        public static void COUNTrundll32BeforeSleep()
        {
            Process[] pcs = Process.GetProcessesByName("rundll32");
            _rundll32COUNT = pcs.Length;
            FileConsole.WriteLine("_rundll32COUNT={0}", pcs.Length);
        }

        /// <summary>
        /// lockCOMPUTER and forceSLEEP both start Rundll32.exe, so one of them still running
        /// between the two calls raises the count.
        /// </summary>
        public static bool isRundll32MOREAfterSleep()
        {
            Process[] pcs = Process.GetProcessesByName("rundll32");
            FileConsole.WriteLine("isRundll32MOREAfterSleep:_rundll32COUNT={0}", pcs.Length);
            if (pcs.Length > _rundll32COUNT)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
  
        public static bool isCurrentWindowZero()
        {
            IntPtr curr = Win32Util.GetForegroundWindow();
            if (curr == IntPtr.Zero)
            {
               return true;
            }
            return false;
        }

        /// <summary>
        /// Checks signals in order and stops at the first hit. First, a running LogonUI process.
        /// Second, no foreground window, unless RunIsFadeScreen is true, in which case it falls
        /// through. Third, the logon user not being the stored active user; this can only fire
        /// after systemStoreActiveUser, because isActiveUser returns true before that.
        /// </summary>
        public static bool isLOCKED()
        {
            bool isLogonUI = duplicatedProcess("LogonUI");
            if (isLogonUI)
            {
                FileConsole.WriteLine("isLOCKED==true : foundLogonUI");
                return true;
            }
            bool zeroFWindow = isCurrentWindowZero();
            if (zeroFWindow)
            {
               if (Win32Util.RunIsFadeScreen())
               {
                  FileConsole.WriteLine("isLOCKED==false : runIsFadeScreen");
               }
               else
               {
                  FileConsole.WriteLine("isLOCKED==true : zeroForegroundWindow");
                  return true;
               }
            }
            bool curActiveUser = isActiveUser();
            if (!curActiveUser)
            {
                FileConsole.WriteLine("isLOCKED==true : isActiveUser");
                return true;
            }
            return false;
        }
        /// <summary>
        /// With SystemRoot "C:\Windows" this runs "C:\Windows\system32\Rundll32.exe
        /// User32.dll,LockWorkStation" and blocks the caller for 5 seconds inside runCommand.
        /// </summary>
        public static  bool lockCOMPUTER()
        {
            string sys32Path = Environment.GetEnvironmentVariable("SystemRoot");
            return runCommand(sys32Path + @"\system32\Rundll32.exe", "User32.dll,LockWorkStation", 5);
        }
        public static bool unlockCOMPUTER()
        {
            return true;
        }
        /// <summary>
        /// Also blocks for 5 seconds, and true only means the process started.
        /// </summary>
        public static bool forceSLEEP()
        {
            string sys32Path = Environment.GetEnvironmentVariable("SystemRoot");
            return runCommand(sys32Path + @"\system32\Rundll32.exe", "powrprof.dll,SetSuspendState 0,1,0", 5);
        }
        
        //< Windows Check Idle
        [StructLayout(LayoutKind.Sequential)]
        internal struct LASTINPUTINFO
        {
            /// <summary>
            /// Must hold the struct size (8 bytes) before the call; the sequential layout matches
            /// the native struct.
            /// </summary>
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// For example, a TickCount of 125000 and a dwTime of 120500 give 4500 ms, which is 4.5
        /// seconds. If the call fails, the difference stays 0 and 0 is returned.
        /// </summary>
        public static  double getIdleTime()
        {
            int tickCount = System.Environment.TickCount;
            int lastInputTick  = 0;
            int timeSinceLastInput = 0;

            LASTINPUTINFO lii = new LASTINPUTINFO();
            lii.cbSize = (uint)Marshal.SizeOf(lii);
            // Call GetLastInputInfo to obtain the system value of the last input event.
            lii.dwTime = 0;
            if (GetLastInputInfo(ref lii))
            {
                // In the default unchecked context the uint-to-int cast and the subtraction wrap
                // alike, so the difference stays correct across the 32-bit tick rollover for gaps
                // under about 24.8 days.
                lastInputTick = (int)lii.dwTime;

                // Number of Ticks since the last input event.
                timeSinceLastInput = tickCount - lastInputTick;
            }
            
            return (timeSinceLastInput / 1000d);
        }
    }
}
