/*
 * Sets up the application. The constructor registers a global exception handler, builds the page
 * frame, adds a service that keeps the XNA FrameworkDispatcher pumped, and stops the phone from
 * locking itself while the user is idle. The root frame is created early but only becomes the
 * visual root after its first navigation, so the splash screen stays up until the first page is
 * ready. All unhandled exceptions are swallowed except ApplicationExitException, which is passed
 * through. On closing, the view model locator is cleaned up.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using TapLock.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using TapLock.Commands;
using TapLock.Communication;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.IO.IsolatedStorage;

namespace TapLock
{
    /// <summary>
    /// Marker exception: the unhandled-exception handler lets it pass unhandled, while it swallows
    /// every other type.
    /// </summary>
    public class ApplicationExitException : Exception { };
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // As an application lifetime object, the service gets StartService and StopService
            // calls from the runtime, and these start and stop its timer.
            Application.Current.ApplicationLifetimeObjects.Add(new XNAFrameworkDispatcherService());

            // With idle detection disabled, the phone does not lock the screen for inactivity, so
            // the app keeps running and watching for input.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode =
                Microsoft.Phone.Shell.IdleDetectionMode.Disabled;

        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
			// Runs only on a real close, not when the app is sent to the background.
			ViewModelLocator.Cleanup();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Outside a debugger a failed navigation is silently ignored.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Returning without setting Handled leaves this exception unhandled, so the runtime
            // handles it as a real crash rather than having it swallowed.
            if (e.ExceptionObject is ApplicationExitException)
            {
                // Swallow this thing
                return;
            }

            // Marking every other exception handled keeps the app alive after any error.
            e.Handled = true;
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor is the only caller, but the flag makes a second call a no-op.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; 
            // this allows the splash screen to remain active until 
            // the application is ready to render.
            RootFrame = new TransitionFrame();
            // The handler sets RootVisual on the first navigation and then unsubscribes itself, so
            // it runs exactly once.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }

    // A service to integrate XNA's FrameworkDispatcher into the application.
    public class XNAFrameworkDispatcherService : IApplicationService
    {
        /// <summary>
        /// Drives the periodic FrameworkDispatcher.Update calls while the service is running.
        /// </summary>
        private DispatcherTimer frameworkDispatcherTimer;

        public XNAFrameworkDispatcherService()
        {
            this.frameworkDispatcherTimer = new DispatcherTimer();
            // A tick is 100 ns, so 333333 ticks is about 33.3 ms, or roughly 30 updates per
            // second.
            this.frameworkDispatcherTimer.Interval = TimeSpan.FromTicks(333333);
            this.frameworkDispatcherTimer.Tick += frameworkDispatcherTimer_Tick;
            // One update happens right away, before StartService starts the timer.
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();
        }

        void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();
        }

        /// <summary>
        /// Called by the runtime because the service is registered in ApplicationLifetimeObjects.
        /// </summary>
        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            this.frameworkDispatcherTimer.Start();
        }

        /// <summary>
        /// Stops the pumping when the runtime shuts the service down.
        /// </summary>
        void IApplicationService.StopService()
        {
            this.frameworkDispatcherTimer.Stop();
        }
    }

}
