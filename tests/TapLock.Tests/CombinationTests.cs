/*
 * Tests MainViewModel on its own, with no host. Four plain Buttons play the lock buttons: each
 * click executes the Combination command with the click's event args. Each test then checks State
 * or the warning visibilities.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TapLock.ViewModel;
using Xunit;

namespace TapLock.Tests
{
	// The combination rules, through MainViewModel's Combination command as the lock buttons raise it
	public class CombinationTests
	{
		readonly MainViewModel viewModel = new MainViewModel();
		readonly Button[] locks = Enumerable.Range(0, 4).Select(n => new Button()).ToArray();

		public CombinationTests()
		{
			foreach (var button in locks) button.Click += (s, e) => viewModel.Combination.Execute(e);
		}

		void Tap(params int[] buttons)
		{
			foreach (var n in buttons) locks[n].OnClick();
		}

		[Fact]
		public void SixTapsThenTheSameSixArm()
		{
			Tap(0, 1, 2, 3, 0, 1);
			Assert.Equal(MainViewModel.TapLockState.Verify, viewModel.State);
			Tap(0, 1, 2, 3, 0, 1);
			Assert.Equal(MainViewModel.TapLockState.Pending, viewModel.State);
		}

		[Fact]
		public void ThreeInARowOnOneLockStartsOver()
		{
			// The third 1 in a row restarts the combination. The count begins again: 2, 3, 0 are
			// three taps and leave the state at Enter, and 1, 2, 3 make six and reach Verify.
			Tap(0, 1, 1, 1);
			Assert.Equal(Visibility.Visible, viewModel.ShowInvalidPasswordThreeConsecutive);
			Tap(2, 3, 0);
			Assert.Equal(MainViewModel.TapLockState.Enter, viewModel.State);
			Tap(1, 2, 3);
			Assert.Equal(MainViewModel.TapLockState.Verify, viewModel.State);
		}

		[Fact]
		public void AWrongTapWhileVerifyingGoesBackToEnter()
		{
			// Six taps reach Verify. The next 0 matches the first stored tap, but 2 differs from
			// the stored 1, which returns the state to Enter.
			Tap(0, 1, 2, 3, 0, 1, 0, 2);
			Assert.Equal(MainViewModel.TapLockState.Enter, viewModel.State);
			Assert.Equal(Visibility.Visible, viewModel.ShowInvalidPassword);
		}
	}
}
