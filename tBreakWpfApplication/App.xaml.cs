/*
 * Decides at start-up, from the keys of the licence table, which pages the main window shows and
 * whether the break monitor runs, and tears both down in reverse order on exit. The licence flags
 * are static, so they can be read without an App instance; the ONDEMAND fields are not set here.
 * RunRestart must go through Shutdown so that Application_Exit stops the monitor and disposes the
 * tray icon before a new copy is launched.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using tBreakWpfApplication.client;
using tBreakWpfApplication.client.core;
using tBreakWpfApplication.client.ui;
using tBreakWpfApplication.client.util;
using Application = System.Windows.Application;

namespace tBreakWpfApplication
{
    /// <summary>
    /// Reads the licence file, shows the page for the licence mode and, in a licensed mode, starts
    /// the break monitor.
    /// </summary>
    public partial class App : Application
    {
        public static bool VALID_LIC_MODE = false;
        public static bool TRIAL_LIC_MODE = false;

        public bool ONDEMAND_LICENSE_PULSED = false;
        public bool ONDEMAND_LICENSE_REACTIVATED = false;
        public bool ONDEMAND_LICENSE_DEACTIVATED = false;
        public bool ONDEMAND_LICENSE_REINSTALLED = false;
        public bool ONDEMAND_LICENSE_REVALIDATED = false;

        public Hashtable resultLicTable;
        public MonitorLOCK _mlock;
        public Plan SelectedPlan;
        public UpdateStatus curUpdatePage;
        public String statusText;

        private NotifyIcon notifyIcon;
        private bool restarting = false;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            resultLicTable = LicUtil.LicenseFileAsTable();
            VALID_LIC_MODE = resultLicTable.ContainsKey("validLicCode");
            TRIAL_LIC_MODE = resultLicTable.ContainsKey("validTrialLicCode");
            bool adMode = resultLicTable.ContainsKey("validAdLicCode");

            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            notifyIcon.Text = tBreakWpfApplication.Properties.Settings.Default.APP_NAME;
            notifyIcon.Visible = true;

            MainWindow mw = new MainWindow();
            MainWindow = mw;
            mw.Show();
            if (adMode)
                mw.adFrame.Navigate(new _adPage());
            else
                mw.adFrame.Navigate(new _blankPage());

            // Trial wins over the other modes: a table holding both validLicCode and
            // validTrialLicCode shows trialpage.xaml. validAdLicCode alone shows MainPage.xaml,
            // and an empty table shows LicensePage.xaml.
            String page = "LicensePage.xaml";
            if (TRIAL_LIC_MODE)
                page = "trialpage.xaml";
            else if (VALID_LIC_MODE || adMode)
                page = "MainPage.xaml";
            mw.mainFrame.Navigate(new Uri(page, UriKind.Relative));

            // Without any licence key _mlock stays null, which Application_Exit checks before
            // stopping it.
            if (VALID_LIC_MODE || TRIAL_LIC_MODE || adMode)
            {
                _mlock = new MonitorLOCK(mw);
                _mlock.start();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The monitor's threads are foreground threads: the process only ends once they stop.
            if (_mlock != null) _mlock.stop();
            notifyIcon.Dispose();
            if (restarting) Process.Start(Process.GetCurrentProcess().MainModule.FileName);
        }

        public void RunRestart()
        {
            // The flag must be set before Shutdown, because Application_Exit reads it to relaunch
            // the same executable.
            restarting = true;
            Shutdown();
        }

        public void showBalloonTip(ToolTipIcon icon, String title, String text, int seconds)
        {
            // BeginInvoke posts the call to the UI thread, so other threads can use this method.
            // seconds is turned into milliseconds, so 5 becomes 5000.
            Dispatcher.BeginInvoke(new Action(() => notifyIcon.ShowBalloonTip(seconds * 1000, title, text, icon)));
        }
    }
}
