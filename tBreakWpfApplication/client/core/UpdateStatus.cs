/*
 * Lets a page act as the target for status text. MainPage registers itself as App.curUpdatePage,
 * updateStatusTB refreshes the text, and getStatusTB exposes the TextBlock.
 */
using System.Windows.Controls;
using tBreakWpfApplication.client.ui;

namespace tBreakWpfApplication.client.core
{
    //using status bar to perform updates on a page
    //needed b/c pages can't access other pages
    //>implement this interface on a page if it has controls to update
    public interface UpdateStatus
    {
        void updateStatusTB();

        System.Windows.Controls.TextBlock getStatusTB();

    }
}
