// Stand-in for the phone's devices and services that TapLock calls: the accelerometer (Microsoft.Devices.Sensors),
// XNA's dispatcher, vector and media player (Microsoft.Xna.Framework) and the ad control
// (Microsoft.Advertising.Mobile.UI). PhoneHost feeds the readings and says whether the phone's music plays.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Xna.Framework;

namespace Microsoft.Devices.Sensors
{
	public enum SensorState
	{
		NotSupported,
		Ready
	}

	public struct AccelerometerReading
	{
		public Vector3 Acceleration { get; internal set; }
	}

	public class SensorReadingEventArgs<T> : EventArgs
	{
		public T SensorReading { get; internal set; }
	}

	// The phone has one; each started sensor gets every reading the phone feeds
	public sealed class Accelerometer : IDisposable
	{
		static readonly List<Accelerometer> started = new List<Accelerometer>();

		public SensorState State { get { return SensorState.Ready; } }
		public AccelerometerReading CurrentValue { get; private set; }
		public event EventHandler<SensorReadingEventArgs<AccelerometerReading>> CurrentValueChanged;

		public void Start()
		{
			lock (started) started.Add(this);
		}

		public void Stop()
		{
			lock (started) started.Remove(this);
		}

		public void Dispose()
		{
			Stop();
		}

		// The phone's accelerometer reads this acceleration
		public static void Feed(Vector3 acceleration)
		{
			Accelerometer[] sensors;
			lock (started) sensors = started.ToArray();
			foreach (var sensor in sensors)
			{
				sensor.CurrentValue = new AccelerometerReading { Acceleration = acceleration };
				if (sensor.CurrentValueChanged != null)
					sensor.CurrentValueChanged(sensor, new SensorReadingEventArgs<AccelerometerReading> { SensorReading = sensor.CurrentValue });
			}
		}
	}
}

namespace Microsoft.Xna.Framework
{
	// XNA's events are pumped here; the stand-in has none
	public static class FrameworkDispatcher
	{
		public static void Update()
		{
		}
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}
}

namespace Microsoft.Xna.Framework.Media
{
	public static class MediaPlayer
	{
		// Whether the phone's own music plays (PhoneHost --music)
		public static bool PhoneMusicPlaying { get; set; }

		public static bool GameHasControl { get { return !PhoneMusicPlaying; } }

		public static void Stop()
		{
			PhoneMusicPlaying = false;
		}
	}
}

namespace Microsoft.Advertising.Mobile.UI
{
	// No ad service here: each Refresh gets the next ad at once and raises AdRefreshed on the UI loop
	public class AdControl : Control
	{
		public string ApplicationId { get; set; }
		public string AdUnitId { get; set; }
		public event EventHandler AdRefreshed;

		public void Refresh()
		{
			Dispatcher.BeginInvoke(() =>
			{
				if (AdRefreshed != null) AdRefreshed(this, EventArgs.Empty);
			});
		}
	}
}
