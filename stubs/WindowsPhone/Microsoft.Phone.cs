// Stand-in for the phone's application model (Microsoft.Phone and the toolkit's TransitionFrame): the frame
// that navigates pages by their XAML and takes the Back key, the app's lifetime, the launchers and the
// store's licence, with only the members TapLock calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
	public class NavigationService
	{
		readonly PhoneApplicationFrame frame;

		internal NavigationService(PhoneApplicationFrame frame)
		{
			this.frame = frame;
		}

		public bool Navigate(Uri source)
		{
			return frame.Navigate(source);
		}
	}

	public class NavigationEventArgs : EventArgs
	{
	}

	public class NavigatingCancelEventArgs : CancelEventArgs
	{
	}

	public class NavigationFailedEventArgs : EventArgs
	{
		public Exception Exception { get; internal set; }
	}
}

namespace Microsoft.Phone.Controls
{
	public class PhoneApplicationPage : Page
	{
		protected internal virtual void OnBackKeyPress(CancelEventArgs e)
		{
		}
	}

	public class PhoneApplicationFrame : ContentControl
	{
		readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

		public event EventHandler<NavigationEventArgs> Navigated;
		public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

		PhoneApplicationPage Page { get { return Content as PhoneApplicationPage; } }

		// Shows the page whose XAML, in the app's assembly, lies at the uri
		public bool Navigate(Uri source)
		{
			if (!Leaving()) return false;
			PhoneApplicationPage page;
			try
			{
				var assembly = Application.Current.GetType().Assembly;
				var xaml = XamlLoader.Read(assembly, source.OriginalString.TrimStart('/'));
				page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType((string)xaml.Attribute(XName.Get("Class", XamlLoader.X))));
			}
			catch (Exception e)
			{
				if (NavigationFailed != null) NavigationFailed(this, new NavigationFailedEventArgs { Exception = e });
				throw;
			}
			if (Page != null) backStack.Push(Page);
			Show(page);
			return true;
		}

		// The phone's Back key: back to the page before, or out of the app on the first page
		public void PressBackKey()
		{
			var e = new CancelEventArgs();
			Page.OnBackKeyPress(e);
			if (e.Cancel || !Leaving()) return;
			if (backStack.Count > 0) Show(backStack.Pop());
			else PhoneApplicationService.Current.Close();
		}

		bool Leaving()
		{
			var e = new NavigatingCancelEventArgs();
			if (Page != null) Page.OnNavigatingFrom(e);
			return !e.Cancel;
		}

		void Show(PhoneApplicationPage page)
		{
			Content = page;
			page.NavigationService = new NavigationService(this);
			page.OnNavigatedTo(new NavigationEventArgs());
			if (Navigated != null) Navigated(this, new NavigationEventArgs());
			Load(page);
		}

		static void Load(DependencyObject element)
		{
			var framework = element as FrameworkElement;
			if (framework != null) framework.OnLoaded();
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) Load(VisualTreeHelper.GetChild(element, i));
		}
	}

	public class TransitionFrame : PhoneApplicationFrame
	{
	}
}

namespace Microsoft.Phone.Shell
{
	public class PhoneApplicationService : IApplicationService
	{
		public PhoneApplicationService()
		{
			Current = this;
		}

		public static PhoneApplicationService Current { get; private set; }
		public IdleDetectionMode UserIdleDetectionMode { get; set; }
		public event EventHandler<LaunchingEventArgs> Launching;
		public event EventHandler<ActivatedEventArgs> Activated;
		public event EventHandler<DeactivatedEventArgs> Deactivated;
		public event EventHandler<ClosingEventArgs> Closing;

		void IApplicationService.StartService(ApplicationServiceContext context)
		{
			if (Launching != null) Launching(this, new LaunchingEventArgs());
		}

		void IApplicationService.StopService()
		{
		}

		// The phone closes the app: Closing, each lifetime object's StopService, then the UI loop ends
		public void Close()
		{
			if (Closing != null) Closing(this, new ClosingEventArgs());
			foreach (IApplicationService service in Application.Current.ApplicationLifetimeObjects) service.StopService();
			Deployment.Current.Dispatcher.Exit();
		}
	}

	public enum IdleDetectionMode
	{
		Enabled,
		Disabled
	}

	public class LaunchingEventArgs : EventArgs
	{
	}

	public class ActivatedEventArgs : EventArgs
	{
	}

	public class DeactivatedEventArgs : EventArgs
	{
	}

	public class ClosingEventArgs : EventArgs
	{
	}
}

namespace Microsoft.Phone.Tasks
{
	// The phone opens the browser; here it says what it opens
	public class WebBrowserTask
	{
		public Uri Uri { get; set; }

		public void Show()
		{
			Console.WriteLine("browser: " + Uri);
		}
	}

	// The phone opens the store's review page for the app; here it says so
	public class MarketplaceReviewTask
	{
		public void Show()
		{
			Console.WriteLine("marketplace review");
		}
	}
}

namespace Microsoft.Phone.Marketplace
{
	// The store's licence for the app: nobody bought it here, so it is a trial
	public class LicenseInformation
	{
		public bool IsTrial()
		{
			return true;
		}
	}
}
