/*
 * Hands the button that raised a routed event to the main view model's AddButton. Requery
 * notifications go through the shared CommandManager singleton.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using TapLock.ViewModel;
using System.Windows;

namespace TapLock.Commands
{
	public class CombinationCommand : ICommand
	{
		private ICommandManager commandManager;
		private MainViewModel viewModel;
		public CombinationCommand(MainViewModel viewModel)
		{
			this.viewModel = viewModel;
			commandManager = CommandManager.Instance;
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged
		{
			add { commandManager.RequerySuggested += value;  }
			remove { commandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
			// Any other parameter, including null, is ignored. A source that is not a Button
			// reaches AddButton as null.
			var args = parameter as RoutedEventArgs;
			if (args != null)
			{
				var btn = args.OriginalSource as Button;
				viewModel.AddButton(btn);
			}
		}
	}
}
