// Stand-in for the phone's background audio (Microsoft.Phone.BackgroundAudio): the app's Play and Stop reach
// the audio agent that WMAppManifest.xml names as user actions, off the UI thread and one call at a time;
// in the agent, the player loads a track from isolated storage and plays it, and each change of its state
// goes to the agent and, as PlayStateChanged, to the app.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Microsoft.Phone.BackgroundAudio
{
	public enum PlayState
	{
		Stopped,
		Playing,
		TrackReady,
		TrackEnded
	}

	public enum UserAction
	{
		Stop,
		Play
	}

	public enum EnabledPlayerControls
	{
		All
	}

	public class AudioTrack
	{
		public AudioTrack(Uri source, string title, string artist, string album, Uri albumArt, string tag, EnabledPlayerControls enabledControls)
		{
			Source = source;
		}

		public Uri Source { get; private set; }
	}

	public sealed class BackgroundAudioPlayer
	{
		const double BytesPerSecond = 16000; // mp3 at 128 kbit/s

		static readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();
		static readonly BackgroundAudioPlayer agentPlayer = new BackgroundAudioPlayer(true);
		static volatile PlayState state;
		static AudioTrack track;
		static long length;
		static int plays;
		readonly bool inAgent;

		static BackgroundAudioPlayer()
		{
			new Thread(() =>
			{
				foreach (var call in calls.GetConsumingEnumerable()) call();
			}) { IsBackground = true }.Start();
		}

		BackgroundAudioPlayer(bool inAgent)
		{
			this.inAgent = inAgent;
		}

		public static BackgroundAudioPlayer Instance { get; } = new BackgroundAudioPlayer(false);
		public event EventHandler PlayStateChanged;
		public PlayState PlayerState { get { return state; } }
		public double Volume { get; set; }

		public AudioTrack Track
		{
			get { return track; }
			set
			{
				track = value;
				using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if (!storage.FileExists(value.Source.OriginalString))
					{
						ToAgent(agent => agent.OnError(agentPlayer, value, new FileNotFoundException(value.Source.OriginalString), false));
						return;
					}
					using (var file = storage.OpenFile(value.Source.OriginalString, FileMode.Open)) length = file.Length;
				}
				Change(PlayState.TrackReady);
			}
		}

		public void Play()
		{
			if (!inAgent)
			{
				ToAgent(agent => agent.OnUserAction(agentPlayer, track, UserAction.Play, null));
				return;
			}
			Change(PlayState.Playing);
			var play = ++plays;
			Task.Delay(TimeSpan.FromSeconds(length / BytesPerSecond)).ContinueWith(t => calls.Add(() =>
			{
				if (play == plays) Change(PlayState.TrackEnded);
			}));
		}

		public void Stop()
		{
			if (!inAgent)
			{
				ToAgent(agent => agent.OnUserAction(agentPlayer, track, UserAction.Stop, null));
				return;
			}
			plays++;
			Change(PlayState.Stopped);
		}

		static void Change(PlayState value)
		{
			state = value;
			if (Instance.PlayStateChanged != null) Instance.PlayStateChanged(Instance, EventArgs.Empty);
			ToAgent(agent => agent.OnPlayStateChanged(agentPlayer, track, value));
		}

		// Each call runs in the agent, started the first time from WMAppManifest.xml and again after it aborts
		static void ToAgent(Action<AudioPlayerAgent> call)
		{
			calls.Add(() =>
			{
				var agent = AudioPlayerAgent.Running ?? (AudioPlayerAgent.Running = Start());
				try
				{
					call(agent);
				}
				catch (Exception e)
				{
					agent.OnError(agentPlayer, track, e, true);
				}
			});
		}

		static AudioPlayerAgent Start()
		{
			var task = XElement.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml")).Descendants("BackgroundServiceAgent")
				.First(a => (string)a.Attribute("Specifier") == "AudioPlayerAgent");
			return (AudioPlayerAgent)Activator.CreateInstance(Assembly.Load((string)task.Attribute("Source")).GetType((string)task.Attribute("Type")));
		}
	}

	public abstract class AudioPlayerAgent
	{
		internal static AudioPlayerAgent Running;

		protected internal virtual void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
		{
		}

		protected internal virtual void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
		{
		}

		protected internal virtual void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
		{
		}

		protected virtual void OnCancel()
		{
		}

		// The agent's call is done; the phone here waits for nothing more
		protected void NotifyComplete()
		{
		}

		// The agent gives up: the next call starts a new one
		protected void Abort()
		{
			Running = null;
		}
	}
}
