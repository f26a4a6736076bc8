/*
 * Code-behind for the about page; it sends one statistics request each time the page finishes
 * loading.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using TapLock.Communication;

namespace TapLock
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The call returns at once, and the response is never read.
            Statistics.FireAndForget("http://stats.example/about");
        }
    }
}
