/*
 * Code-behind for the page that lists plans and lets the user switch the active one. On load it
 * registers itself with App as the page that receives status text. It then restores the selected
 * plan from App, or from PlanService, and selects the matching list item without running the
 * change handler. A later user selection is accepted only while unlocked time is still shorter
 * than the new plan's session length. An accepted plan is stored, persisted as active, and _mlock
 * is restarted. A rejected choice puts the previous item back in the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using tBreakWpfApplication.client.util;
using tBreakWpfApplication.Properties;
using System.Management;
using System.Diagnostics;
using tBreakWpfApplication.client.ui;
using tBreakWpfApplication.client.core;

using System.Windows.Forms;
using Application = System.Windows.Application;
using Process = System.Diagnostics.Process;
using ProcessModule = System.Diagnostics.ProcessModule;
using System.Web;
using System.Web.Security;



namespace tBreakWpfApplication
{
    public partial class MainPage : System.Windows.Controls.Page, UpdateStatus
    {

        public Plan _selectedPlan;
        /// <summary>
        /// The setter also copies the plan to App.SelectedPlan, so Page_Loaded on a later instance
        /// of this page can restore it.
        /// </summary>
        public Plan SelectedPlan { get { return _selectedPlan; } set { _selectedPlan = value; appCurrent.SelectedPlan = value; } }

        private App appCurrent = (App)Application.Current;

        /// <summary>
        /// Stays false until Page_Loaded ends, so selection events raised while the list is being
        /// filled or first selected are ignored.
        /// </summary>
        private Boolean Page_Loaded_Called = false;
        public MainPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            if (appCurrent.curUpdatePage != null)
            {
                appCurrent.curUpdatePage = this;
            }
            // The page becomes the target of status updates, and then shows the status text App
            // already holds.
            appCurrent.curUpdatePage = this;
            updateStatusTB();

            Plan plan = appCurrent.SelectedPlan;
            if (plan == null)
            {
                // was not initialized and db was loaded
                plan = PlanService.GetActivePlan();
            }

            if (plan != null)
            {
                // Plans are matched by Name rather than by reference, so the list's own instance
                // is selected. If no name matches, SelectedPlan keeps its earlier value.
                foreach (Plan p in lbPlans.Items)
                {
                    if (p.Name.Equals(plan.Name))
                    {
                        SelectedPlan = p;
                        break;
                    }
                }

                // The handler is detached while the selection is set in code, so the elapsed-time
                // check and _mlock.restart do not run on load.
                lbPlans.SelectionChanged -= this.lbPlans_SelectionChanged;
                lbPlans.SelectedItem = SelectedPlan;
                lbPlans.SelectionChanged += this.lbPlans_SelectionChanged;
            }
            else
            {
                FileConsole.WriteLine("ERROR: no active plan!");
            }

            editLinkTB.Visibility = Visibility.Visible;
            Page_Loaded_Called = true;
        }

        private void lbPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!Page_Loaded_Called)
            {
                return;
            }

            // Input to the main window is blocked while the change is handled. It is restored
            // after the try/catch, so an exception caught there does not leave the window
            // disabled.
            appCurrent.MainWindow.IsHitTestVisible = false;

            Plan addedItemPlan = (Plan)e.AddedItems[0];
            Plan removedItemPlan = e.RemovedItems.Count > 0 ? (Plan)e.RemovedItems[0] : null;

            try
            {
                // Session holds minutes as text. For example, Session "45" with 2820 unlocked
                // seconds gives 47 minutes, which is at least 45, so the change is rejected. A
                // parse failure goes to the catch block and is only logged.
                Double newSessionMinutes = Double.Parse(addedItemPlan.Session);
                Double elapsedMinutes = appCurrent._mlock.swElapsed.TotalUnlockedSeconds() / 60;

                if (elapsedMinutes >= newSessionMinutes)
                {
                    System.Windows.MessageBox.Show(String.Format("The action is ignored!\n Elapsed time {0:F1} > new session time {1:F1}.", elapsedMinutes, newSessionMinutes), tBreakWpfApplication.Properties.Settings.Default.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    System.Windows.Controls.ListBox lb = (System.Windows.Controls.ListBox)sender;
                    lb.SelectionChanged -= this.lbPlans_SelectionChanged;
                    // Puts the previous plan back without re-entering this handler.
                    // removedItemPlan is null when nothing was selected before.
                    lb.SelectedItem = removedItemPlan;
                    lb.SelectionChanged += this.lbPlans_SelectionChanged;
                }
                else
                {
                    SelectedPlan = addedItemPlan;
                    // Persists the choice before _mlock is restarted, so the active plan stored by
                    // PlanService matches the plan the timer now runs under.
                    PlanService.SetActivePlan(SelectedPlan);

                    FileConsole.WriteLine("lbPlans_SelectionChanged=" + SelectedPlan);

                    appCurrent._mlock.restart();
                }
            }
            catch (Exception ex)
            {
                FileConsole.WriteLine("ERROR: lbPlans_SelectionChanged " + ex.Message);
            }

            appCurrent.MainWindow.IsHitTestVisible = true;
        }

        public void updateStatusTB()
        {
            String text = appCurrent.statusText;
            // A null status leaves the text already shown unchanged.
            if (text != null)
            {
                this.statusTB.Text = text;
            }
        }

        public TextBlock getStatusTB()
        {
            return this.statusTB;
        }

        private void editLink_Click(object sender, RoutedEventArgs e)
        {
            // Click handling goes to ImpersonateUtil.handleClick along with the hyperlink's
            // NavigateUri.
            ImpersonateUtil.handleClick(sender, e, editLink.NavigateUri);
        }
    }
}
