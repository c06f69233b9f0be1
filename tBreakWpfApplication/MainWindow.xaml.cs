using System.Windows;

namespace tBreakWpfApplication
{
    /// <summary>
    /// Holds the pages in mainFrame, and the ad page or a blank page in adFrame.
    /// </summary>
    public partial class MainWindow : Window
    {
        public _adPage theAdPage;

        public MainWindow()
        {
            InitializeComponent();
            Title = Properties.Settings.Default.APP_TITLE;
        }
    }
}
