/*
 * Decides whether admin-only navigation may continue. handleClick first asks
 * UserUtil.isLogonAdmin, then a cached flag from an earlier AdminAuthenticate call; if both are
 * false, it cancels the event and sends the main frame to the logon page. AdminAuthenticate logs
 * the given account on to the local machine with LogonUser and impersonates it. While
 * impersonating, it checks whether that name is a direct member of the local Administrators group,
 * then undoes the impersonation. A positive result is cached for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Permissions;
using System.DirectoryServices;

namespace tBreakWpfApplication.client.util
{
    public class ImpersonateUtil
    {

        /// <summary>
        /// Levels passed to DuplicateToken; only SecurityImpersonation is used.
        /// </summary>
        private enum SECURITY_IMPERSONATION_LEVEL : int
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        }

        /// <summary>
        /// Arguments for LogonUser: an interactive logon type with the default logon provider.
        /// </summary>
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        // Use the LogonUser and the DuplicateToken functions
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(
           // Domain (if local, use computer name)
        String lpszUsername,
        String lpszDomain,
        String lpszPassword,
        int dwLogonType,
        int dwLogonProvider,
        ref IntPtr phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);
        
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool DuplicateToken(
            IntPtr ExistingTokenHandle,
            int SECURITY_IMPERSONATION_LEVEL,
            ref IntPtr DuplicateTokenHandle);

        /// <summary>
        /// Starts false and is set by AdminAuthenticate; a false result is stored too, but only
        /// true short-circuits later calls.
        /// </summary>
        private static bool _cachedIsAdminAuthenticated = false;
        
        public static bool IsAdminAuthenticated()
        {
            return _cachedIsAdminAuthenticated;
        }

        [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
        public static bool AdminAuthenticate(String sUsername, String sPassword)
        {
            // Once one authentication has succeeded, later calls return true without looking at
            // the new username or password.
            if (_cachedIsAdminAuthenticated) return _cachedIsAdminAuthenticated;
            
            bool val = false;
            try
            {
                // A failed logon returns null, so val stays false; any exception, including one
                // from the group lookup, is logged and also leaves val false.
                WindowsImpersonationContext context = ImpersonateUser(sUsername, sPassword);
                if (context != null) {
                    try {
                        val = IsAdminByUsername(sUsername);
                    }
                    finally {
                        // Undo in finally restores the original thread identity even if the
                        // membership check throws.
                        context.Undo();
                        context.Dispose();
                    }
                    context = null;
                }
            }
            catch (Exception ex)
            {
                FileConsole.WriteLine("ERROR: AdminAuthenticate " + ex.Message);
            }
            _cachedIsAdminAuthenticated = val;
            return val;
        }

        public static bool IsAdminByUsername(String sUsername)
        {
            // The full member list is written to FileConsole before the check.
            List<String> vList = ImpersonateUtil.GetADGroupUsers();
            FileConsole.WriteLine(String.Join(",", vList.ToArray()));
            // The comparison ignores case and matches the bare account name only, with no domain
            // or machine part; members of nested groups are not listed, so they do not match.
            return vList.Contains(sUsername, StringComparer.OrdinalIgnoreCase);
        }

        private static List<String> GetADGroupUsers()
        {
            List<String> names = new List<string>();
            using (DirectoryEntry group = new DirectoryEntry("WinNT://./Administrators,group"))
            {
                foreach (object member in (System.Collections.IEnumerable)group.Invoke("Members"))
                using (DirectoryEntry memberEntry = new DirectoryEntry(member))
                {
                    string path = memberEntry.Path;
                    string sMemberName = path.Substring(path.LastIndexOf("/") + 1);
                    names.Add(sMemberName);
                }
            }
            return names;
        }

        public static WindowsImpersonationContext ImpersonateUser(String sUsername, String sPassword)
        {
            
            IntPtr handle = IntPtr.Zero;
            IntPtr dupeTokenHandle = IntPtr.Zero;
            try
            {
                WindowsImpersonationContext ImpersonatedUser = null;
                string cLog = null;   
                // Passing the machine name as the domain makes LogonUser check the account against
                // local accounts.
                string sDomainName = Environment.MachineName;
             
                // Call LogonUser to obtain a handle to an access token.
                bool returnValue = LogonUser(sUsername, sDomainName, sPassword,
                        LOGON32_LOGON_INTERACTIVE,
                       LOGON32_PROVIDER_DEFAULT,
                        ref handle);

                // A wrong password or unknown account returns null instead of throwing; the
                // finally block still closes any handle that was opened.
                if (false == returnValue)
                {
                    int ret = Marshal.GetLastWin32Error();
                    cLog+="LogonUser() failed with error code: " + ret + "\r\n";
                    return null;
                }
                cLog+="Before impersonation: "+ WindowsIdentity.GetCurrent().Name + "\r\n";

                // The parameter int Token is the handle returned by LogonUser. //
                // If the token is a primary token, you can immediately call //
                // WindowsIdentity.Impersonate() method to impersonate your client. // 
                // If the token is an impersonation token,
                // you need to duplicate the token by calling DuplicateToken() // to create a primary token for use with the WindowsIdentity class.
                bool bRetVal = DuplicateToken(handle, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, ref dupeTokenHandle);
                if (false == bRetVal)
                {
                    int ret = Marshal.GetLastWin32Error();
                    cLog+="DuplicateToken() failed with error code: "+ ret + "\r\n";
                    return null;
                }

                WindowsIdentity newId = new WindowsIdentity(dupeTokenHandle);
                // Impersonate changes the current thread's identity until Undo; the caller owns
                // the returned context and must Undo and Dispose it, as AdminAuthenticate does.
                ImpersonatedUser = newId.Impersonate();
                cLog+="After impersonation: " + WindowsIdentity.GetCurrent().Name + "\r\n";
                return ImpersonatedUser;

            }
            catch (Exception e)
            {
                FileConsole.WriteLine("ERROR: " +e.Message) ;
                // Errors are logged and then passed on, so AdminAuthenticate's catch receives
                // them.
                throw e;
            }
            finally
            {   
                // Close the handle created by the LogonUser call after // finishing with the impersonation to avoid leaking handles.
                if (handle != IntPtr.Zero)
                    CloseHandle(handle);
                // WindowsIdentity keeps its own copy of the token, so closing both handles here
                // does not end the impersonation.
                if (dupeTokenHandle != IntPtr.Zero)
                    CloseHandle(dupeTokenHandle);
            } //end_finally
                
        } // end_ImpersonateUser

        /// <summary>
        /// Fits a routed-event handler with an extra Uri. It lets the event continue only for an
        /// admin; otherwise it marks the event handled and navigates the main frame to the logon
        /// page.
        /// </summary>
        public static void handleClick(object sender, System.Windows.RoutedEventArgs e, Uri navigateUri)
        {
            /***
             * Make Sure login user = admin
             * ***/
            bool val = UserUtil.isLogonAdmin();
            if (val == false)
            {
                val = ImpersonateUtil.IsAdminAuthenticated();
                if (val == false)
                {

                    /**
                     * Redirect To Logon Page
                     **/
                    e.Handled = true;
                    // These casts throw InvalidCastException if the running application or its
                    // main window is not of the types App and MainWindow.
                    App app = (App)App.Current;
                    MainWindow mw = (MainWindow)app.MainWindow;
                    mw.mainFrame.Navigate(new Uri("LogonPage.xaml", UriKind.RelativeOrAbsolute));

                }
            }           
            
           
        }
    }
}
