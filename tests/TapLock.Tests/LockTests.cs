/*
 * Runs the lock's main paths in a PhoneHost process and checks the screens it prints. Arm, which
 * AlarmTests shares, enters the same six taps twice and waits through the countdown until the
 * armed text appears.
 */
using Xunit;

namespace TapLock.Tests
{
	// Setting, verifying and arming the lock, the reset button, the sensitivity slider and leaving while armed
	public class LockTests
	{
		internal const string Enter = "请输入六次点击的组合";
		internal const string Armed = "警报已启动";

		internal static void Arm(Phone phone)
		{
			phone.Tap(1, 2, 3, 4, 1, 2);
			phone.WaitFor("请再次输入组合");
			phone.Tap(1, 2, 3, 4, 1, 2);
			phone.WaitFor("警报设置在 5 秒");
			phone.WaitFor(Armed);
		}

		[Fact]
		public void SetVerifyAndArmAfterTheCountdown()
		{
			using (var phone = new Phone())
			{
				Arm(phone);
				// Arming alone must not start the alarm player.
				Assert.DoesNotContain("alarm player", phone.WaitFor(Armed));
			}
		}

		[Fact]
		public void ResetClearsTheTaps()
		{
			using (var phone = new Phone())
			{
				phone.Tap(1, 2, 3);
				phone.Send("tap Reset");
				phone.WaitFor("组合已重置");
				phone.Tap(4, 1, 2);
				// After the reset, three more taps still leave the Enter prompt; only three
				// further taps, six since the reset, ask for the combination again.
				Assert.Contains(Enter, phone.WaitFor(s => !s.Contains("组合已重置")));
				phone.Tap(3, 4, 1);
				phone.WaitFor("请再次输入组合");
			}
		}

		[Fact]
		public void SliderAtTheTopTurnsMovementOffAndStillLocks()
		{
			using (var phone = new Phone())
			{
				phone.Send("slide 1000");
				phone.WaitFor("\nOff\n");
				Arm(phone);
				phone.Send("move 0 0 -1", "move 1 1 1");
				phone.Tap(1, 2, 3, 4, 1, 2);
				Assert.DoesNotContain("alarm player", phone.WaitFor("已解锁"));
				phone.WaitFor(Enter);
			}
		}

		[Fact]
		public void LeavingIsRefusedWhilePendingAndStartsTheAlarmWhenArmed()
		{
			using (var phone = new Phone())
			{
				// Twelve taps set and verify the combination in one go, so the countdown is
				// running when back is pressed.
				phone.Tap(1, 2, 3, 4, 1, 2, 1, 2, 3, 4, 1, 2);
				phone.WaitFor("警报设置在");
				phone.Send("back");
				phone.WaitFor(Armed);
				phone.Send("back");
				// The second back, while armed, stays on MainPage and starts the alarm player.
				Assert.StartsWith("MainPage", phone.WaitFor("alarm player"));
			}
		}
	}
}
