/*
 * Code-behind for the main lock page. It stops the user from leaving while the view model is
 * armed: in Alarm, Back and navigation away are cancelled and the alarm is started, and in
 * Pending, navigation away is simply blocked. Returning to the page in Alarm also starts the
 * alarm. On load it sends a statistics request and subscribes to "NavigationRequest" messages so
 * other code can navigate this page's frame.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TapLock.ViewModel;
using System.Windows.Navigation;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace TapLock
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The DataContext is assumed to be a MainViewModel; every handler here dereferences it
            // without a null check.
            MainViewModel viewModel = this.DataContext as MainViewModel;
            if (viewModel.State == MainViewModel.TapLockState.Alarm)
            {
                // Cancelling Back keeps the app open, and StartAlarm does nothing if the alarm is
                // already sounding.
                e.Cancel = true;
                viewModel.StartAlarm();
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            MainViewModel viewModel = this.DataContext as MainViewModel;
            if (viewModel.State == MainViewModel.TapLockState.Alarm)
            {
                e.Cancel = true;
                viewModel.StartAlarm();
            }
            else if	(viewModel.State == MainViewModel.TapLockState.Pending) 
            {
                // Pending is the countdown before arming, so leaving is blocked but no alarm
                // sounds yet.
                e.Cancel = true;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // This could happen if a) program is stared from background, and b) after the control
            // panel closes and the user places the tip back to the display. Check if alarm was active in such cases
            MainViewModel viewModel = this.DataContext as MainViewModel;
            // StartAlarm returns early unless the alarm is off, so re-entering the page during a
            // running alarm does not restart it.
            if (viewModel.State == MainViewModel.TapLockState.Alarm)
            {
                viewModel.StartAlarm();
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Communication.Statistics.FireAndForget("http://bit.ly/taplock11_home");

            // When the properties page sends a message to navigate to a new uri, invoke the Navigate() method.
            Messenger.Default.Unregister<Uri>(this, "NavigationRequest");
            // Unregistering first means a repeated Loaded event does not leave two registrations,
            // and BeginInvoke moves the navigation onto the page's UI thread.
            Messenger.Default.Register<Uri>(this, "NavigationRequest",
                uri => this.Dispatcher.BeginInvoke(() => this.NavigationService.Navigate(uri)));
        }
    }
}
