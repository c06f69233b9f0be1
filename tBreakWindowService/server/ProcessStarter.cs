/*
 * Launches a program inside the session of whoever sits at the physical console, using that user's
 * token and environment. The constructor captures the session id and user token once, and every
 * later startProcess call reuses them, so a ProcessStarter reflects the console user at the time
 * it was built. startProcess returns only whether the launch succeeded, and the new process's
 * handles are closed right away.
 */
using System;
using System.Runtime.InteropServices;

namespace tBreakWindowService.server
{
    /// <summary>
    /// Starts a process as the user of the active console session (Windows sessions: WTS).
    /// </summary>
    public class ProcessStarter
    {
        public int activeUserSessionId;
        public IntPtr activeUserToken = IntPtr.Zero;

        public ProcessStarter()
        {
            // When no session is attached to the console, the API returns 0xFFFFFFFF, which this
            // cast turns into -1.
            activeUserSessionId = (int)WTSGetActiveConsoleSessionId();
            IntPtr token;
            // If the token can't be obtained, activeUserToken stays IntPtr.Zero and startProcess
            // is still given that zero token.
            if (WTSQueryUserToken((uint)activeUserSessionId, out token)) activeUserToken = token;
        }

        public bool startProcess(String processName, String processPath)
        {
            IntPtr environment;
            // When the call fails, a zero block makes the new process inherit the calling
            // process's environment instead of the user's.
            if (!CreateEnvironmentBlock(out environment, activeUserToken, false)) environment = IntPtr.Zero;
            STARTUPINFO si = new STARTUPINFO();
            si.cb = Marshal.SizeOf(si);
            // Naming the interactive window station and desktop puts the program's windows where
            // the console user can see them.
            si.lpDesktop = @"winsta0\default";
            PROCESS_INFORMATION pi;
            // Only the application path is passed and the command line is null, so the program
            // starts without arguments. processName is used only in the error log.
            bool started = CreateProcessAsUser(activeUserToken, processPath, null, IntPtr.Zero, IntPtr.Zero, false,
                CREATE_UNICODE_ENVIRONMENT, environment, null, ref si, out pi);
            // The block is freed whether or not the launch succeeded.
            if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
            if (started)
            {
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
            }
            else
            {
                tBreakWpfApplication.client.util.FileConsole.WriteLine("ERROR: startProcess " + processName + " " + Marshal.GetLastWin32Error());
            }
            return started;
        }

        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public String lpReserved;
            public String lpDesktop;
            public String lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, String applicationName, String commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, String currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
