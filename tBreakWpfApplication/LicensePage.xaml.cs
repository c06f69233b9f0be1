/*
 * Collects an owner email and license code through properties exposed by making the page its own
 * DataContext, then validates and registers them. Both the submit button and LoginTheUserCommand
 * lead to submitButton_Click. The command runs only when both values are non-empty. The click
 * handler checks the fields locally, marks failing ones red with a tooltip and shows a combined
 * error. If both pass, it calls LicUtil.RemoteLicense and rereads the license table; on acceptance
 * it resets the "USER" store and restarts the app. oldColor is shared across clicks so fields can
 * be restored once they pass.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using tBreakWpfApplication.client.ui;
using tBreakWpfApplication.Commands;
using tBreakWpfApplication.client.util;

namespace tBreakWpfApplication
{
    /// <summary>
    /// Interaction logic for LicensePage.xaml
    /// </summary>
    public partial class LicensePage : Page, INotifyPropertyChanged
    {
        private App appCurrent = (App)Application.Current;

        /// <summary>
        /// Holds the email box's original foreground, captured on the first submit, so red-flagged
        /// fields can be restored when they later pass validation.
        /// </summary>
        private Brush oldColor;

        public LicensePage()
        {
            InitializeComponent();
            DataContext = this;
            // Focus starts on the email box, but moves to the code box when the app's license
            // table already holds "origCode".
            ownerEmailTB.Focus();
            appCurrent.resultLicTable.ContainsKey("origEmail");
            if (appCurrent.resultLicTable.ContainsKey("origCode"))
                ownerCodeTB.Focus();
        }

        private void submitButton_Click(object sender, RoutedEventArgs e)
        {
            //Disable button
            Button dbLic = (Button)sender;
            // The button stays disabled through the synchronous validation and remote call, and is
            // re-enabled at the end on every path.
            dbLic.IsEnabled = false;

            string username = OwnerEmail;
            string password = OwnerCode;
            // Stays null while no field fails; the code checks below use that null to decide
            // whether to add a newline and whether to take focus.
            string errorMessage = null;

            //Reset Errors
            formErrorTB.Visibility = Visibility.Collapsed;
            // Captured only once so that a red foreground set by an earlier failure is never saved
            // as the original.
            if (oldColor == null)
                oldColor = ownerEmailTB.Foreground;

            if (String.IsNullOrEmpty(username))
            {
                ownerEmailTB.Focus();
                ownerEmailTB.Foreground = Brushes.Red;
                ownerEmailTB.ToolTip = "Owner Email is required!";
                errorMessage += ownerEmailTB.ToolTip.ToString();
            }
            else if (!LicUtil.isValidEmail(username))
            {
                ownerEmailTB.Focus();
                ownerEmailTB.Foreground = Brushes.Red;
                ownerEmailTB.ToolTip = "Owner Email is invalid!";
                errorMessage += ownerEmailTB.ToolTip.ToString();
            }
            else
            {
                ownerEmailTB.Foreground = oldColor;
            }

            // Example: with both fields empty the message becomes "Owner Email is
            // required!\nLicense Code is required!" and focus stays on the email box.
            if (String.IsNullOrEmpty(password))
            {
                ownerCodeTB.Foreground = Brushes.Red;
                ownerCodeTB.ToolTip = "License Code is required!";
                if (errorMessage != null)
                {
                    errorMessage += "\n";
                }
                else
                {
                    ownerCodeTB.Focus();
                }
                errorMessage += ownerCodeTB.ToolTip.ToString();
            }
            else if (!LicUtil.isValidCode(password) && !LicUtil.isValidAdCode(password) && !LicUtil.isValidTrialCode(password))
            {
                // A code is rejected only when the regular, ad and trial checks all fail.
                ownerCodeTB.Foreground = Brushes.Red;
                ownerCodeTB.ToolTip = "License Code is invalid!";
                if (errorMessage != null)
                {
                    errorMessage += "\n";
                }
                else
                {
                    ownerCodeTB.Focus();
                }
                errorMessage += ownerCodeTB.ToolTip.ToString();
            }
            else
            {
                ownerCodeTB.Foreground = oldColor;
            }

            // The remote registration is attempted only when both fields passed the local checks.
            if (String.IsNullOrEmpty(errorMessage))
            {
                bool isConnect = LicUtil.RemoteLicense("REGISTER", Properties.Settings.Default.APP_NAME, username, password);
                if (isConnect)
                {
                    // The server's verdict is read back from the license file; an "invalidLicCode"
                    // key means the code was rejected.
                    Hashtable resultLicTable = LicUtil.LicenseFileAsTable();
                    if (resultLicTable.ContainsKey("invalidLicCode"))
                    {
                        formErrorTB.Text = "License Code is invalid!";
                        formErrorTB.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        XmlDB.newInstanceReset("USER");
                        appCurrent.RunRestart();
                    }
                }
                else
                {
                    formErrorTB.Text = "Connection failed! Please try again later!";
                    formErrorTB.Visibility = Visibility.Visible;
                }
            } else {
                formErrorTB.Text = errorMessage;
                formErrorTB.Visibility = Visibility.Visible;
            }
            dbLic.IsEnabled = true;
        }

        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Raises the event only when a handler is attached, avoiding a null invocation.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Implement INotifyPropertyChanged

        #region Login the User

        private string _login;
        /// <summary>
        /// Each setter raises PropertyChanged with its own property name so bound views can
        /// refresh.
        /// </summary>
        public string OwnerEmail
        {
            get { return _login; }
            set
            {
                _login = value;
                OnPropertyChanged("OwnerEmail");
            }
        }

        private string _password;
        public string OwnerCode
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("OwnerCode");
            }
        }

        private DelegateCommand loginTheUserCommand;

        public ICommand LoginTheUserCommand
        {
            get
            {
                if (loginTheUserCommand == null)
                {
                    // Created on first access and reused afterwards, with CanLoginTheUser deciding
                    // whether it may run.
                    loginTheUserCommand = new DelegateCommand(LoginTheUser, CanLoginTheUser);
                }
                return loginTheUserCommand;
            }
        }

        /// <summary>
        /// Checks only for non-empty values; email and code formats are checked later in
        /// submitButton_Click.
        /// </summary>
        private bool CanLoginTheUser()
        {

            if (String.IsNullOrEmpty(OwnerEmail))
                return false;

            if (String.IsNullOrEmpty(OwnerCode))
                return false;

            return true;
        }

        private void LoginTheUser()
        {
            // Passes the real submit button because the click handler casts sender to Button to
            // disable it; the event args go unused there, so null is fine.
            submitButton_Click(submitButton, null);
        }

        #endregion Login the User
    }
}
