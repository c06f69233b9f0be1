/*
 * RunSwitchToFadeScreen creates the fade-screen desktop and makes it the input desktop, and
 * RunSwitchToOrigScreen switches input back to the Default desktop. RunIsFadeScreen tells which of
 * them currently receives input by comparing the input desktop's name. All three return false
 * instead of throwing when a call fails. The window helpers are plain user32 imports.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace tBreakWpfApplication.client.util
{
    /// <summary>
    /// user32 calls: window titles, the foreground window, and the switch between the user's
    /// desktop and a fade-screen desktop of this app's own.
    /// </summary>
    public class Win32Util
    {
        private const String FADE_DESKTOP = "tBreakFadeScreen";
        private const String ORIG_DESKTOP = "Default";
        private const uint DESKTOP_ALL_ACCESS = 0x01FF | 0x000F0000;
        private const int UOI_NAME = 2;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateDesktop(String lpszDesktop, IntPtr lpszDevice, IntPtr pDevmode, int dwFlags, uint dwDesiredAccess, IntPtr lpsa);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenDesktop(String lpszDesktop, int dwFlags, bool fInherit, uint dwDesiredAccess);

        [DllImport("user32.dll")]
        private static extern IntPtr OpenInputDesktop(int dwFlags, bool fInherit, uint dwDesiredAccess);

        [DllImport("user32.dll")]
        private static extern bool SwitchDesktop(IntPtr hDesktop);

        [DllImport("user32.dll")]
        private static extern bool CloseDesktop(IntPtr hDesktop);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetUserObjectInformation(IntPtr hObj, int nIndex, StringBuilder pvInfo, int nLength, out int lpnLengthNeeded);

        /// <summary>
        /// True while the input desktop is the fade screen.
        /// </summary>
        public static bool RunIsFadeScreen()
        {
            IntPtr input = OpenInputDesktop(0, false, DESKTOP_ALL_ACCESS);
            if (input == IntPtr.Zero) return false;
            StringBuilder name = new StringBuilder(256);
            int needed;
            // nLength is in bytes; with Unicode characters of two bytes each, the 256-character
            // buffer is passed as 512.
            bool found = GetUserObjectInformation(input, UOI_NAME, name, name.Capacity * 2, out needed);
            // The handle is closed before the compare, since the name has already been copied into
            // the buffer.
            CloseDesktop(input);
            // The compare is exact and case-sensitive, and a failed name query counts as not being
            // on the fade screen.
            return found && FADE_DESKTOP.Equals(name.ToString());
        }

        public static bool RunSwitchToFadeScreen()
        {
            IntPtr fade = CreateDesktop(FADE_DESKTOP, IntPtr.Zero, IntPtr.Zero, 0, DESKTOP_ALL_ACCESS, IntPtr.Zero);
            // SwitchDesktop is only reached when CreateDesktop returned a handle.
            return fade != IntPtr.Zero && SwitchDesktop(fade);
        }

        public static bool RunSwitchToOrigScreen()
        {
            IntPtr orig = OpenDesktop(ORIG_DESKTOP, 0, false, DESKTOP_ALL_ACCESS);
            if (orig == IntPtr.Zero) return false;
            bool switched = SwitchDesktop(orig);
            // The handle is only needed for the switch, so it is closed right after.
            CloseDesktop(orig);
            return switched;
        }
    }
}
