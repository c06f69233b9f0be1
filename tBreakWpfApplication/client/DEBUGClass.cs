using System;
using System.Windows;
using tBreakWpfApplication.client.util;

namespace tBreakWpfApplication.client
{
    /// <summary>
    /// The monitor's way to the window and the app. It is called from the monitor's threads, so
    /// every window call goes through the window's Dispatcher.
    /// </summary>
    public class DEBUGClass
    {
        public static Window mWindow;

        public static App appCurrent
        {
            get { return (App)Application.Current; }
        }

        public static void FileConsole_writeLine(String text)
        {
            FileConsole.WriteLine(text);
        }

        /// <summary>
        /// Brings the window in front of the user; a topmost window stays there.
        /// </summary>
        public static void NotifyWindow(bool topmost)
        {
            mWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                mWindow.Show();
                if (mWindow.WindowState == WindowState.Minimized) mWindow.WindowState = WindowState.Normal;
                mWindow.Topmost = topmost;
                mWindow.Activate();
            }));
        }

        /// <summary>
        /// Shows the monitor's message on the status line of the current page.
        /// </summary>
        public static void showLockMessageBox(bool isLock, String message)
        {
            mWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                appCurrent.statusText = message;
                if (appCurrent.curUpdatePage != null) appCurrent.curUpdatePage.updateStatusTB();
            }));
        }

        public static String getWindowTitle()
        {
            return (String)mWindow.Dispatcher.Invoke(new Func<String>(() => mWindow.Title));
        }

        public static void setWindowTitle(String title)
        {
            mWindow.Dispatcher.Invoke(new Action(() => mWindow.Title = title));
        }

        public static void SetHitTestVisible(bool visible)
        {
            mWindow.Dispatcher.BeginInvoke(new Action(() => mWindow.IsHitTestVisible = visible));
        }
    }
}
