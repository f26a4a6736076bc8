// Stand-in for Silverlight for Windows Phone (System.Windows): the application, its one UI loop, the base
// elements and the message box, with only the members TapLock calls. PhoneHost plays the phone around it.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
	public class Application
	{
		public Application()
		{
			Current = this;
		}

		public static Application Current { get; private set; }
		public ResourceDictionary Resources { get; } = new ResourceDictionary();
		public IList ApplicationLifetimeObjects { get; } = new ArrayList();
		public UIElement RootVisual { get; set; }
		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

		public static void LoadComponent(object component, Uri resourceLocator)
		{
			XamlLoader.Load(component, resourceLocator);
		}

		// The app's content files lie beside it
		public static StreamResourceInfo GetResourceStream(Uri uriResource)
		{
			var path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
			return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
		}

		// An exception that app code left unhandled on the UI loop: true when the app handled it
		internal static bool Handled(Exception exception)
		{
			var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
			if (Current != null && Current.UnhandledException != null) Current.UnhandledException(Current, args);
			return args.Handled;
		}
	}

	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
		public Exception ExceptionObject { get; internal set; }
		public bool Handled { get; set; }
	}

	public class ResourceDictionary : Dictionary<object, object>
	{
	}

	public interface IApplicationService
	{
		void StartService(ApplicationServiceContext context);
		void StopService();
	}

	public class ApplicationServiceContext
	{
	}

	public class Deployment
	{
		public static Deployment Current { get; } = new Deployment();
		public Dispatcher Dispatcher { get; } = new Dispatcher();
	}

	public class DependencyObject
	{
		public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }
	}

	public enum Visibility
	{
		Visible,
		Collapsed
	}

	public class UIElement : DependencyObject
	{
		public Visibility Visibility { get; set; }
	}

	public class FrameworkElement : UIElement
	{
		internal Dictionary<string, object> NameScope = new Dictionary<string, object>();

		public string Name { get; set; }
		public object DataContext { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public event RoutedEventHandler Loaded;

		public object FindName(string name)
		{
			object element;
			return NameScope.TryGetValue(name, out element) ? element : null;
		}

		internal void OnLoaded()
		{
			if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
		}
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public class RoutedEventArgs : EventArgs
	{
		public object OriginalSource { get; internal set; }
	}

	public enum MessageBoxButton
	{
		OK,
		OKCancel
	}

	public enum MessageBoxResult
	{
		OK,
		Cancel
	}

	// The phone shows the box on its screen (the console) and the user answers it (PhoneHost's ok or cancel)
	public static class MessageBox
	{
		static readonly BlockingCollection<MessageBoxResult> answers = new BlockingCollection<MessageBoxResult>();
		static volatile bool open;

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
		{
			Console.WriteLine(caption);
			Console.WriteLine(messageBoxText);
			Console.WriteLine();
			open = true;
			var answer = answers.Take();
			open = false;
			return answer;
		}

		public static void Answer(MessageBoxResult result)
		{
			if (open) answers.Add(result);
		}
	}
}

namespace System.Windows.Resources
{
	public class StreamResourceInfo
	{
		public StreamResourceInfo(Stream stream)
		{
			Stream = stream;
		}

		public Stream Stream { get; private set; }
	}
}

namespace System.Windows.Threading
{
	// The phone's one UI loop: BeginInvoke queues work from any thread, Run works it off on its own thread
	public class Dispatcher
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		bool running;

		public void BeginInvoke(Action a)
		{
			queue.Add(a);
		}

		// Runs until the app leaves; an exception that the app leaves unhandled ends the app here
		public void Run()
		{
			running = true;
			while (running)
			{
				var action = queue.Take();
				try
				{
					action();
				}
				catch (Exception e)
				{
					if (!Application.Handled(e)) throw;
				}
			}
		}

		internal void Exit()
		{
			running = false;
		}
	}

	// Ticks on the UI loop in real time
	public class DispatcherTimer
	{
		System.Threading.Timer timer;

		public TimeSpan Interval { get; set; }
		public event EventHandler Tick;

		public void Start()
		{
			Stop();
			System.Threading.Timer started = null;
			started = timer = new System.Threading.Timer(state => Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				if (timer == started && Tick != null) Tick(this, EventArgs.Empty);
			}), null, Interval, Interval);
		}

		public void Stop()
		{
			if (timer != null) timer.Dispose();
			timer = null;
		}
	}
}
