/*
 * Drives a PhoneHost process through Phone. Each test arms the lock with LockTests.Arm, or taps
 * from the start, then feeds accelerometer readings or taps and waits for the screens showing the
 * alarm, the unlock or the ads.
 */
using System;
using System.Linq;
using Xunit;

namespace TapLock.Tests
{
	// The alarm while armed: movement, wrong tries, unlocking, and the ads outside the Enter state
	public class AlarmTests
	{
		/// <summary>
		/// The line that Show prints for a panel whose background brush has this colour.
		/// </summary>
		const string Red = "background #80FF0000";

		[Fact]
		public void MovementStartsTheAlarmAndTheSixTapsStopIt()
		{
			using (var phone = new Phone())
			{
				LockTests.Arm(phone);
				phone.Send("move 0 0 -1", "move 0.5 0.5 -1");
				phone.WaitFor(s => s.Contains(Red) && s.Contains("alarm player"));
				phone.Tap(1, 2, 3, 4, 1, 2);
				phone.WaitFor("已解锁");
				phone.WaitFor(LockTests.Enter);
				// After unlocking, a further second of screens must show neither the red
				// background nor a playing alarm.
				Assert.DoesNotContain(phone.Watch(TimeSpan.FromSeconds(1)), s => s.Contains(Red) || s.Contains("Playing"));
			}
		}

		[Fact]
		public void ThreeWrongTriesStartTheAlarm()
		{
			using (var phone = new Phone())
			{
				LockTests.Arm(phone);
				phone.Tap(4);
				phone.WaitFor(Red);
				phone.Tap(4, 4);
				phone.WaitFor("alarm player");
			}
		}

		[Fact]
		public void AdsShowOneAtATimeOutsideTheEnterState()
		{
			using (var phone = new Phone())
			{
				Assert.DoesNotContain("\nad ", phone.WaitFor("MainPage"));
				phone.Tap(1, 2, 3, 4, 1, 2);
				phone.WaitFor(s => s.Split('\n').Count(line => line.StartsWith("ad MicrosoftAdControl")) == 1);
			}
		}
	}
}
