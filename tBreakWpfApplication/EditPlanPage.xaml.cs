/*
 * Lets the user change the selected plan's six settings from list boxes and save them. On load the
 * page highlights the plan held by the App. Save reads each list's selection and refuses the
 * change when the unlocked time already spent meets the new session length. Otherwise it writes
 * the values into that plan, stores it through PlanService.UpdatePlan and restarts the monitor
 * timer. Save and Cancel both leave through mainLink.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using tBreakWpfApplication.client.util;
using tBreakWpfApplication.client.ui;

namespace tBreakWpfApplication
{
    public partial class EditPlanPage : Page
    {
        /// <summary>
        /// Shared App instance; SelectedPlan and the _mlock monitor are both reached through it.
        /// </summary>
        private App appCurrent = (App)Application.Current;

        public EditPlanPage()
        {
            InitializeComponent();
            // Back to the plan page the app shows.
            mainLink.NavigateUri = new Uri(App.TRIAL_LIC_MODE ? "trialpage.xaml" : "MainPage.xaml", UriKind.Relative);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The plan is chosen on another page and handed over through the App; when none is
            // set, the list keeps its default selection.
            Plan selectedPlan = appCurrent.SelectedPlan;
            if (selectedPlan != null)
            {
                lbSelectedPlans.SelectedItem = selectedPlan;
                FileConsole.WriteLine(selectedPlan.ToString());
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel navigates away through mainLink without storing anything.
            mainLink.DoClick();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // With no plan selected there is nothing to save.
            if (lbSelectedPlans.SelectedItem == null) return;
            NameValue mode = (NameValue)lbModes.SelectedItem;
            NameValue offBegin = (NameValue)lbOffBegins.SelectedItem;
            NameValue offEnd = (NameValue)lbOffEnds.SelectedItem;
            NameValue session = (NameValue)lbSessions.SelectedItem;
            NameValue sbreak = (NameValue)lbBreaks.SelectedItem;
            NameValue onTotal = (NameValue)lbOnTotals.SelectedItem;

            double newSession = double.Parse(session.Value);
            // Unlocked seconds are turned into minutes to match the session value. For example,
            // 1800 seconds gives 30.0, so a new 30-minute session is refused because 30.0 >= 30.
            double elapsedSession = this.appCurrent._mlock.swElapsed.TotalUnlockedSeconds() / 60.0;
            if (elapsedSession >= newSession)
            {
                MessageBox.Show(String.Format("The action is ignored!\n Elapsed time {0:F1} > new session time {1:F1}.", elapsedSession, newSession),
                    Properties.Settings.Default.APP_TITLE,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The selected list item is changed in place and then stored for the logon user.
            Plan plan = (Plan)lbSelectedPlans.SelectedItem;
            plan.OnMode = mode.Value;
            plan.OffBegin = offBegin.Value;
            plan.OffEnd = offEnd.Value;
            plan.Session = session.Value;
            plan.SBreak = sbreak.Value;
            plan.OnTotal = onTotal.Value;
            PlanService.UpdatePlan(plan);
            try
            {
                // restart monitor timer
                this.appCurrent._mlock.restart();
            }
            catch (Exception ex) { FileConsole.WriteLine("ERROR: lbPlans_SelectionChanged " + ex.Message); }

            mainLink.DoClick();
        }

        private void lbSelectedPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
