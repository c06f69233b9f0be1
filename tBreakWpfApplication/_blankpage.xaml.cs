/*
 * Empty page whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace tBreakWpfApplication
{
    public partial class _blankPage : Page
    {
        public _blankPage()
        {
            InitializeComponent();
        }
    }
}
