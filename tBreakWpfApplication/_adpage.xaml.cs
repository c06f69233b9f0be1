/*
 * Hosts a WinForms WebBrowser that loads a remote license page and runs license actions that the
 * page requests through links. The constructor attaches the browser handlers, registers the page
 * as MainWindow.theAdPage, and starts the first navigation. The URL gets a timestamp and, when App
 * has license results, the product, email, code and hardware ID. When the top-level document
 * finishes loading, links with target "command" are collected, but only if the document's scheme
 * and server match PRODUCT_LIFE_URL. Each link's name is then dispatched to
 * processOnDemandCommand. Each action is guarded by a flag on App that is set after it runs, so
 * reloading the page does not repeat it in the same session.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using System.Web.Security;
using System.Web;
using System.Management;
using tBreakWpfApplication.client.util;
using System.Collections;
using tBreakWpfApplication.client.ui;
using System.ComponentModel;

namespace tBreakWpfApplication
{
    /// <summary>
    /// Interaction logic for _adPage.xaml
    /// </summary>
    public partial class _adPage : System.Windows.Controls.Page
    {
        
        /// <summary>
        /// Static, so it counts every construction of this page. Its value is written to the
        /// command log lines to tell instances apart.
        /// </summary>
        static int INSTANCE_ID = 0;

        private App appCurrent = (App)System.Windows.Application.Current;
        private System.Windows.Forms.WebBrowserDocumentCompletedEventHandler completedEventHandler;
        private System.ComponentModel.CancelEventHandler cancelEventHandler;
        /// <summary>
        /// Counts DocumentCompleted events for logging. When a top-level load finishes it is
        /// rounded up to the next multiple of 10, so each page load's log numbering starts on a
        /// fresh ten.
        /// </summary>
        int DocumentCompletedCOUNT = 0;

        string active_url;

        public _adPage()
        {
            InitializeComponent();

            INSTANCE_ID++;

            this.completedEventHandler = new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.BrowserControl_DocumentCompleted);
            this.cancelEventHandler = new System.ComponentModel.CancelEventHandler(this.BrowserControl_NewWindow);
            this.BrowserControl.DocumentCompleted += this.completedEventHandler;
            this.BrowserControl.NewWindow += this.cancelEventHandler;

            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            // Registers this instance with the main window, so code holding MainWindow can reach
            // it, for example to call refresh.
            mw.theAdPage = this;

            initBrowserControl();


        }

        private String initUriString()
        {
            // The Ticks value makes every request URL different, so the browser does not reuse an
            // earlier response.
            String url = LicUtil.PRODUCT_LIFE_URL + "?t=" + DateTime.Now.Ticks;

            // Without a license result table, the URL carries only the timestamp.
            if (appCurrent.resultLicTable != null)
            {
                foreach (String oName in appCurrent.resultLicTable.Keys)
                {
                    FileConsole.WriteLine(String.Format("ADPAGE {0}: {1}", oName, appCurrent.resultLicTable[oName]));
                }

                // A missing key gives null from the Hashtable indexer, and concatenation turns it
                // into an empty value, for example "&P=".
                url += "&P=" + appCurrent.resultLicTable["origProduct"];
                url += "&E=" + appCurrent.resultLicTable["origEmail"];
                url += "&C=" + appCurrent.resultLicTable["origCode"];
                url += "&H=" + HardwareID.getUniqueID(null);

            }

            return url;

        }
        public void initBrowserControl()
        {

            // Shortcuts, the context menu and scroll bars are turned off before the first
            // navigation, so the page cannot be driven from the keyboard or menu.
            this.BrowserControl.WebBrowserShortcutsEnabled = false;
            this.BrowserControl.IsWebBrowserContextMenuEnabled = false;
            this.BrowserControl.ScrollBarsEnabled = false;


            System.Uri u = new System.Uri(initUriString());


            this.BrowserControl.Navigate(u);
        }

        public void refresh()
        {
            // Builds the URL again, so a refresh carries a new timestamp and the current license
            // values.
            this.BrowserControl.Navigate(new System.Uri(initUriString()));
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// DocumentCompleted also fires for frames. Only the event whose e.Url equals the browser's
        /// own Url marks the end of the top-level document.
        /// </summary>
        private void BrowserControl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            System.Windows.Forms.WebBrowser wb = (System.Windows.Forms.WebBrowser)sender;
            String senderAuthority = wb.Document.Url.Authority;
            String senderTitle = wb.DocumentTitle;
            FileConsole.WriteLine(String.Format("DocumentCompletedCOUNT={0}\nsenderAuthority={1}\nsenderTitle={2}\nsender.Url=={3}\ne.Url={4}",
                DocumentCompletedCOUNT++,
                senderAuthority,
                senderTitle,
                wb.Url,
                e.Url));

            // An error or cancel page is detected by its title and is never scanned for commands.
            bool hasError = senderTitle.Equals("Internet Explorer cannot display the webpage");
            hasError = hasError || senderTitle.Equals("Navigation Canceled");
            if (hasError)
            {
                return;
            }

            // For example, if the count is 3 after the increment in the log call, Ceiling(0.3) *
            // 10 sets it to 10. A count of exactly 10 stays 10.
            if (wb.Url == e.Url)
            {
                DocumentCompletedCOUNT = (int)(Math.Ceiling(DocumentCompletedCOUNT / 10.0) * 10);

                FileConsole.WriteLine(String.Format("Run {0}", "BrowserControl_UrlCompleted"));
                BrowserControl_UrlCompleted(sender, e);
            }
        }

        private void BrowserControl_UrlCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Commands are honoured only from the license server. Any other host or scheme is
            // logged and skipped.
            if (!isLicenseOrigin(BrowserControl.Document.Url))
            {
                FileConsole.WriteLine(String.Format("ONDEMAND_COMMAND_SKIPPED {0}: {1}", INSTANCE_ID, BrowserControl.Document.Url));
                return;
            }

            HtmlElementCollection links = BrowserControl.Document.Links;
            Hashtable ht = new Hashtable();
            // Only links with target="command" are kept. They are keyed by their name attribute,
            // which becomes the action string.
            foreach (HtmlElement link in links)
            {
                String target = link.GetAttribute("target");
                if (!String.IsNullOrEmpty(target) && target.Equals("command"))
                {
                    ht.Add(link.Name, link);
                }
            }

            // execute command start
            if (ht.Count > 0)
            {
                // Hashtable enumeration order is not defined, so actions do not necessarily run in
                // the order they appear on the page.
                foreach (String action in ht.Keys)
                {
                    processOnDemandCommand(action, (HtmlElement)ht[action]);
                }
            }
            // execute command end
        }

        private static bool isLicenseOrigin(Uri url)
        {
            if (url == null || !url.IsAbsoluteUri)
            {
                return false;
            }
            Uri expected = new Uri(LicUtil.PRODUCT_LIFE_URL);
            return Uri.Compare(url, expected, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        void processOnDemandCommand(String action, HtmlElement link)
        {
            // argv holds comma-separated arguments. href is an optional follow-up address, and an
            // href ending in "EMPTY" means no navigation.
            String argv = link.GetAttribute("argv");
            String href = link.GetAttribute("href");
            if (!String.IsNullOrEmpty(action))
            {
                switch (action)
                {
                    case "pulse-license":
                        // Runs only in valid or trial license mode. The flag is set only after a
                        // successful pulse, so a failure is tried again on the next load.
                        if ((App.VALID_LIC_MODE || App.TRIAL_LIC_MODE) && !appCurrent.ONDEMAND_LICENSE_PULSED)
                        {
                            Boolean ret = LicUtil.OnDemandPulseLicense();
                            if (ret)
                            {
                                if (!String.IsNullOrEmpty(href) && !href.EndsWith("EMPTY"))
                                {
                                    System.Uri u = new System.Uri(href);
                                    // The true argument opens the address in a new window. That
                                    // raises NewWindow, and BrowserControl_NewWindow does not
                                    // cancel it.
                                    this.BrowserControl.Navigate(u, true);
                                }
                                appCurrent.ONDEMAND_LICENSE_PULSED = true;
                            }
                        }

                        break;
                    case "reactivate-license":
                    case "recharge-license":
                        if (!appCurrent.ONDEMAND_LICENSE_REACTIVATED && !String.IsNullOrEmpty(argv))
                        {
                            // Reactivation and recharge share this code and differ only in the
                            // type string. argv must split into exactly two parts, for example
                            // "A,B" gives "A" and "B", or nothing happens.
                            String type = action.Equals("reactivate-license") ? "REACTIVATE" : "ONDEMANDCHARGE";
                            String[] crv = argv.Split(',');
                            if (crv.Length == 2)
                            {

                                Boolean isDuplicate = false;
                                Boolean ret = LicUtil.OnDemandReactivateLicense(type, crv[0], crv[1], ref isDuplicate);
                                // A result flagged as a duplicate leaves the flag unset and
                                // triggers no restart.
                                if (ret && !isDuplicate)
                                {
                                    if (!String.IsNullOrEmpty(href) && !href.EndsWith("EMPTY"))
                                    {
                                        System.Uri u = new System.Uri(href);
                                        this.BrowserControl.Navigate(u, true);
                                    }
                                    // The restart is queued at Background priority, so it runs
                                    // after this handler and the navigation call have returned.
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(delegate
                                    {
                                        appCurrent.RunRestart();
                                        return null;
                                    }
                                ), null);

                                    appCurrent.ONDEMAND_LICENSE_REACTIVATED = true;
                                }

                            }
                        }
                        break;
                    case "deactivate-license":
                        if ((App.VALID_LIC_MODE || App.TRIAL_LIC_MODE) && !appCurrent.ONDEMAND_LICENSE_DEACTIVATED)
                        {

                            Boolean needDeactivate = true;
                            // When argv is given, OnDemandFilterTarget decides whether this
                            // installation is targeted. Without argv, deactivation always
                            // proceeds.
                            if (!String.IsNullOrEmpty(argv))
                            {
                                String[] cv = argv.Split(',');
                                needDeactivate = LicUtil.OnDemandFilterTarget(cv[0], cv[1]);
                            }

                            if (needDeactivate)
                            {

                                Boolean ret = LicUtil.OnDemandDeactivateLicense();
                                if (ret)
                                {
                                    if (!String.IsNullOrEmpty(href) && !href.EndsWith("EMPTY"))
                                    {
                                        System.Uri u = new System.Uri(href);
                                        this.BrowserControl.Navigate(u, true);
                                    }
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(delegate
                                    {
                                        appCurrent.RunRestart();
                                        return null;
                                    }
                                ), null);

                                    appCurrent.ONDEMAND_LICENSE_DEACTIVATED = true;
                                }
                            }

                        }

                        break;

                    case "reinstall-license":
                        if ((App.VALID_LIC_MODE || App.TRIAL_LIC_MODE) && !appCurrent.ONDEMAND_LICENSE_REINSTALLED)
                        {

                            Boolean needReinstall = true;
                            if (!String.IsNullOrEmpty(argv))
                            {
                                String[] cv = argv.Split(',');
                                needReinstall = LicUtil.OnDemandFilterTarget(cv[0], cv[1]);
                            }

                            if (needReinstall)
                            {
                                if (!String.IsNullOrEmpty(href) && !href.EndsWith("EMPTY"))
                                {
                                    LicUtil.OnDemandReinstallLicense(href);
                                }
                            }
                            // Unlike the other actions, this flag is set even when the filter
                            // rejects or href is missing, so reinstall is tried at most once per
                            // session.
                            appCurrent.ONDEMAND_LICENSE_REINSTALLED = true;
                        }

                            break;
                    case "check-version":
                        if (!appCurrent.ONDEMAND_LICENSE_REVALIDATED)
                        {
                            // argv is passed through as it is and may be null or empty.
                            Boolean ret = LicUtil.OnDemandRevalidateLicense(argv);
                            if (ret)
                            {
                                if (!String.IsNullOrEmpty(href) && !href.EndsWith("EMPTY"))
                                {
                                    System.Uri u = new System.Uri(href);
                                    this.BrowserControl.Navigate(u, true);
                                }
                                appCurrent.ONDEMAND_LICENSE_REVALIDATED = true;
                            }
                        }

                        break;
                }

                // Every non-empty action name is logged, including ones no case handles and ones
                // whose guards skipped them.
                FileConsole.WriteLine(String.Format("ONDEMAND_COMMAND_RUNNED {0}: {1}({2}) [{3}] ", INSTANCE_ID, action, argv, link.OuterHtml));
            }

        }

        private void LinkClicked(object sender, EventArgs e)
        {
            HtmlElement element = BrowserControl.Document.ActiveElement;
            // Records the href of the element that currently has focus in the document.
            active_url = element.GetAttribute("href");
        }

        private void BrowserControl_NewWindow(object sender, CancelEventArgs e)
        {
            // Only writes the last recorded href. e.Cancel is not set, so the new window still
            // opens.
            Console.WriteLine(active_url);
        }

    }
}
