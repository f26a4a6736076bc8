/*
 * Checks the rules in process, without PhoneHost: MovementSensor through readings fed to the
 * accelerometer, the audio agent's loop through BackgroundAudioPlayer, and the trial flag.
 */
using System;
using System.Collections.Concurrent;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Xna.Framework;
using Xunit;

namespace TapLock.Tests
{
	// The rules under the jobs: movement over the threshold, the agent's alarm loop, the trial licence
	public class RuleTests
	{
		[Fact]
		public void MovementCountsOnlyOverTheThresholdOnTwoAxes()
		{
			var moves = 0;
			using (var sensor = new MovementSensor())
			{
				sensor.Start(0.1);
				sensor.MovementDetected += (s, e) => moves++;
				Accelerometer.Feed(new Vector3(0, 0, -1));
				Accelerometer.Feed(new Vector3(0.5f, 0, -1));
				Accelerometer.Feed(new Vector3(0.5f, 0.05f, -0.95f));
				Assert.Equal(0, moves);
				// (0.5, 0.05, -0.95) changed y and z by only 0.05 each, so it did not count. From
				// there (0.7, 0.2, -0.95) changes x by 0.2 and y by 0.15, both over 0.1, so it
				// counts.
				Accelerometer.Feed(new Vector3(0.7f, 0.2f, -0.95f));
				Assert.Equal(1, moves);
				sensor.Stop();
				// started again, it still reports to the handler it had
				sensor.Start(0.1);
				// Had this first reading after the restart been compared with (0.7, 0.2, -0.95),
				// it would count too; the asserted 2 means Start begins with no previous reading.
				Accelerometer.Feed(new Vector3(0, 0, -1));
				Accelerometer.Feed(new Vector3(0.5f, 0.5f, -1));
				Assert.Equal(2, moves);
				sensor.Stop();
			}
		}

		[Fact]
		public void TheAgentPlaysTheAlarmAgainAfterItEndsUntilStopped()
		{
			using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
				if (!storage.FileExists("alarm.mp3")) storage.CreateFile("alarm.mp3").Dispose();
			var player = BackgroundAudioPlayer.Instance;
			var states = new ConcurrentQueue<PlayState>();
			player.PlayStateChanged += (s, e) => states.Enqueue(player.PlayerState);
			player.Play();
			// Two Playing states with a TrackEnded between them show the agent loading the track
			// again.
			Assert.True(SpinWait.SpinUntil(() => states.Count(state => state == PlayState.Playing) >= 2, 10000));
			Assert.Contains(PlayState.TrackEnded, states);
			player.Stop();
			Thread.Sleep(500);
			var stopped = states.Count;
			Thread.Sleep(500);
			Assert.Equal(stopped, states.Count);
		}

		[Fact]
		public void TheStoreLicenceIsATrial()
		{
			Assert.True(TrialManager.IsTrial);
		}
	}
}
