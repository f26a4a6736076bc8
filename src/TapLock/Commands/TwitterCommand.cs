/*
 * Sends a statistics request through Statistics.FireAndForget, then opens a fixed web address in
 * the phone's browser through WebBrowserTask.
 */
using System;
using System.Windows.Input;
using Microsoft.Phone.Tasks;
using TapLock.Communication;

namespace TapLock.Commands
{
	public class TwitterCommand
		: ICommand
	{
		private ICommandManager commandManager;
		private WebBrowserTask task;
		public TwitterCommand()
		{
			// One task is reused by every Execute; only its Uri is set before each Show.
			task = new WebBrowserTask();
			commandManager = CommandManager.Instance;
		}

		public bool CanExecute(object parameter)
		{
			// The constructor always creates the task, so this is true.
			return task != null;
		}

		public event EventHandler CanExecuteChanged
		{
			add { commandManager.RequerySuggested += value;  }
			remove { commandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
			Statistics.FireAndForget("http://stats.example/supportpage");

			task.Uri = new Uri("http://social.example/supportapp/");
			task.Show();
		}
	}
}
