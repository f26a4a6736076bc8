/*
 * Turns the command parameter into a Uri and publishes it through the default MvvmLight messenger
 * under the NavigationRequest token. Whichever receiver registered that token handles it.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;

namespace TapLock.Commands
{
	public class NavigateCommand : ICommand
	{
		private ICommandManager commandManager;
		public NavigateCommand()
		{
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
			// Both relative and absolute strings are accepted, but a null parameter throws here.
			var uri = parameter.ToString();
			var toSend = new Uri(uri, UriKind.RelativeOrAbsolute);

			Messenger.Default.Send(toSend, "NavigationRequest");
		}
	}
}
