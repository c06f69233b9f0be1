/*
 * Shows the user's plans, lets a click make one of them the active plan, and displays a status
 * text. On load the page registers itself with the App as the page to update and shows the current
 * status. It then selects the App's plan or, failing that, the stored active plan. A later
 * selection is checked against the unlocked time already spent: an allowed change is stored as
 * active and restarts the monitor timer, while a refused one puts the old selection back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using tBreakWpfApplication.client.util;
using tBreakWpfApplication.client.core;
using tBreakWpfApplication.client.ui;

namespace tBreakWpfApplication
{
    public partial class TrialPage : Page, UpdateStatus
    {
        private App appCurrent = (App)Application.Current;
        /// <summary>
        /// Mirrored into App.SelectedPlan by the property setter, so other pages see the same plan.
        /// </summary>
        public Plan _selectedPlan = null;
        /// <summary>
        /// Set at the end of Page_Loaded; selection events raised before then are ignored.
        /// </summary>
        private bool Page_Loaded_Called = false;

        public TrialPage()
        {
            InitializeComponent();
        }

        public Plan SelectedPlan
        {
            get
            {
                return _selectedPlan;
            }
            set
            {
                _selectedPlan = value;
                appCurrent.SelectedPlan = value;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (appCurrent.curUpdatePage != null) { // remove old reference
                appCurrent.curUpdatePage = this;
            }

            appCurrent.curUpdatePage = this; // NOTE: put here

            updateStatusTB();

            Plan activePlan = appCurrent.SelectedPlan;
            if (activePlan == null) {
                activePlan = PlanService.GetActivePlan();
            }
            if (activePlan != null){
                // Plans are matched by Name and the list's own item is kept, so the selection
                // refers to an object the ListBox contains.
                foreach (Plan plan in lbPlans.Items) {
                    if (plan.Name.Equals(activePlan.Name)) {
                        SelectedPlan = plan;
                        break;
                    }
                }
                // do not impact selected plan
                lbPlans.SelectionChanged -= lbPlans_SelectionChanged;
                lbPlans.SelectedItem = SelectedPlan;
                lbPlans.SelectionChanged += lbPlans_SelectionChanged;
            }
            else {
                FileConsole.WriteLine("ERROR: no active plan!");
            }
            Page_Loaded_Called = true;
        }

        private void lbPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Page_Loaded_Called)
                return;

            // The window ignores clicks while the change is checked and stored, and takes them
            // again after the try block.
            appCurrent.MainWindow.IsHitTestVisible = false;

            // A first selection removes nothing: a refused change then selects nothing again.
            Plan newPlan = (Plan)e.AddedItems[0];
            Plan oldPlan = e.RemovedItems.Count > 0 ? (Plan)e.RemovedItems[0] : null;
            try
            {
                double newSession = double.Parse(newPlan.Session);
                // As on the edit page, seconds become minutes, so 2700 seconds gives 45.0 and a
                // 45-minute plan is refused.
                double elapsedSession = this.appCurrent._mlock.swElapsed.TotalUnlockedSeconds() / 60.0;
                if (elapsedSession >= newSession)
                {
                    MessageBox.Show(String.Format("The action is ignored!\n Elapsed time {0:F1} > new session time {1:F1}.", elapsedSession, newSession),
                        Properties.Settings.Default.APP_TITLE,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    ListBox lb = (ListBox)sender;
                    // do not impact selected plan
                    lb.SelectionChanged -= lbPlans_SelectionChanged;
                    lb.SelectedItem = oldPlan;
                    lb.SelectionChanged += lbPlans_SelectionChanged;
                }
                else
                {
                    // For an accepted change, the property setter updates the App, then the plan
                    // is stored as active before the monitor restarts.
                    SelectedPlan = newPlan;
                    PlanService.SetActivePlan(SelectedPlan);
                    FileConsole.WriteLine("lbPlans_SelectionChanged=" + SelectedPlan);
                    // restart monitor timer
                    this.appCurrent._mlock.restart();
                }
            }
            catch (Exception ex) { FileConsole.WriteLine("ERROR: lbPlans_SelectionChanged " + ex.Message); }

            appCurrent.MainWindow.IsHitTestVisible = true;
        }

        public void updateStatusTB()
        {
            // A null status leaves the text block showing its previous text.
            String newText = appCurrent.statusText;
            if (newText != null)
            {
                this.statusTB.Text = newText;
            }
        }
        // UpdateStatusTThread use it
        public TextBlock getStatusTB()
        {
            return this.statusTB;
        }

        private void editLink_Click(object sender, RoutedEventArgs e)
        {
            // check if from click or key Enter
            ImpersonateUtil.handleClick(sender, e, editLink.NavigateUri);
        }
    }
}
