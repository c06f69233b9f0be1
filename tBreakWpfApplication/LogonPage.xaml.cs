/*
 * Checks that both logon fields are filled, then asks ImpersonateUtil to authenticate the pair. It
 * either shows the gathered errors under the form or moves on to EditPlanPage.xaml.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using tBreakWpfApplication.client.util;

namespace tBreakWpfApplication
{
    /// <summary>
    /// Administrator logon for a user who is no administrator; on success the plan editor opens.
    /// </summary>
    public partial class LogonPage : Page
    {
        public LogonPage()
        {
            InitializeComponent();
            adminNameTB.Focus();
        }

        private void logonButton_Click(object sender, RoutedEventArgs e)
        {
            String errorMessage = null;
            if (String.IsNullOrEmpty(adminNameTB.Text))
            {
                adminNameTB.Focus();
                errorMessage = "Administrator Name is required!";
            }
            if (String.IsNullOrEmpty(adminPasswordPB.Password))
            {
                // With both fields empty, the two messages are joined by a line break and focus
                // stays on the name box. With only the password empty, focus moves to the password
                // box.
                if (errorMessage != null)
                    errorMessage += "\n";
                else
                    adminPasswordPB.Focus();
                errorMessage += "Password is required!";
            }
            // Authentication is tried only when both fields passed the checks above.
            if (errorMessage == null && !ImpersonateUtil.AdminAuthenticate(adminNameTB.Text, adminPasswordPB.Password))
            {
                errorMessage = "Logon failed!";
            }

            if (errorMessage != null)
            {
                formErrorTB.Text = errorMessage;
                formErrorTB.Visibility = Visibility.Visible;
                return;
            }
            NavigationService.Navigate(new Uri("EditPlanPage.xaml", UriKind.Relative));
        }
    }
}
