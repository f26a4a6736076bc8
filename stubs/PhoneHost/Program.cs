// Stand-in for the phone around TapLock (the Windows Phone OS shell): starts the app as the phone does,
// shows the page shown as text and takes the user's input as typed lines (see the README).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using TapLock;

namespace PhoneHost
{
	public static class Program
	{
		static App app;

		public static int Main(string[] args)
		{
			// Whether the phone's own music plays is fixed for the whole run by the --music
			// argument, whereas on a phone MediaPlayer reflects music the user starts or stops at
			// any time.
			MediaPlayer.PhoneMusicPlaying = args.Contains("--music");
			var dispatcher = Deployment.Current.Dispatcher;
			dispatcher.BeginInvoke(Start);
			dispatcher.BeginInvoke(Show);
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (line == "ok" || line == "cancel") MessageBox.Answer(line == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel);
					else if (words.Length == 4 && words[0] == "move") Accelerometer.Feed(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])));
					else dispatcher.BeginInvoke(() => Act(words));
					// after what the action queued in its turn
					dispatcher.BeginInvoke(() => dispatcher.BeginInvoke(Show));
				}
				// after the last line's screen
				dispatcher.BeginInvoke(() => dispatcher.BeginInvoke(() => PhoneApplicationService.Current.Close()));
			}) { IsBackground = true }.Start();
			try
			{
				dispatcher.Run();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.GetType().FullName);
				return 1;
			}
			return 0;
		}

		// The phone starts the app: its lifetime objects (Launching), then the start page of its manifest
		static void Start()
		{
			app = new App();
			PhoneApplicationService.Current.Closing += (s, e) => Console.WriteLine("closed");
			foreach (IApplicationService service in app.ApplicationLifetimeObjects) service.StartService(new ApplicationServiceContext());
			var start = XElement.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml")).Descendants("DefaultTask").First();
			app.RootFrame.Navigate(new Uri("/" + (string)start.Attribute("NavigationPage"), UriKind.Relative));
		}

		static void Act(string[] words)
		{
			var elements = Visible(app.RootFrame.Content as DependencyObject).ToList();
			if (words.Length == 2 && words[0] == "tap")
			{
				var buttons = elements.OfType<Button>().ToList();
				// A tap finds its button by name first and only then by content, and a word that
				// matches no button does nothing; on a phone a tap lands on whatever lies under a
				// point of the screen.
				var button = buttons.FirstOrDefault(b => b.Name == words[1]) ?? buttons.FirstOrDefault(b => Equals(b.Content, words[1]));
				if (button != null) button.OnClick();
			}
			else if (words.Length == 2 && words[0] == "slide")
				elements.OfType<Slider>().First().Value = Number(words[1]);
			else if (words.Length == 1 && words[0] == "back")
				app.RootFrame.PressBackKey();
		}

		static void Show()
		{
			var page = app.RootFrame.Content as DependencyObject;
			Console.WriteLine(page == null ? "(no page)" : page.GetType().Name);
			foreach (var element in Visible(page))
			{
				var panel = element as Panel;
				var brush = panel == null ? null : panel.Background as SolidColorBrush;
				if (element is TextBlock) Console.WriteLine(((TextBlock)element).Text);
				else if (element is Button) Console.WriteLine("[" + ((Button)element).Name + "] " + ((Button)element).Content);
				else if (element is Slider) Console.WriteLine("slider " + ((Slider)element).Value.ToString(CultureInfo.InvariantCulture));
				else if (element is Microsoft.Advertising.Mobile.UI.AdControl) Console.WriteLine("ad " + ((FrameworkElement)element).Name);
				else if (brush != null && brush.Color.A != 0) Console.WriteLine("background " + brush.Color);
			}
			if (BackgroundAudioPlayer.Instance.PlayerState != PlayState.Stopped) Console.WriteLine("alarm player " + BackgroundAudioPlayer.Instance.PlayerState);
			Console.WriteLine();
		}

		// The page's elements that show, in order
		static System.Collections.Generic.IEnumerable<DependencyObject> Visible(DependencyObject element)
		{
			if (element == null || (element is UIElement && ((UIElement)element).Visibility != Visibility.Visible)) yield break;
			yield return element;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
				foreach (var child in Visible(VisualTreeHelper.GetChild(element, i))) yield return child;
		}

		static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
