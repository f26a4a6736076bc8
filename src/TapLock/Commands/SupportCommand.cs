/*
 * Command that records a support-page hit and then opens the vendor support page in the phone
 * browser; like the other commands, CanExecuteChanged forwards to CommandManager's
 * RequerySuggested.
 */
using System.Windows.Input;
using TapLock.Commands;
using Microsoft.Phone.Tasks;
using System;


namespace TapLock.Commands
{
	/// <summary>
	/// This Command is used to open the support page in the browser
	/// </summary>
    public class SupportCommand : ICommand
    {
        private ICommandManager commandManager;
        private WebBrowserTask task;

        /// <summary>
        /// Initializes a new instance of the SupportCommand class.
        /// </summary>
        public SupportCommand()
        {
            task = new WebBrowserTask();
            commandManager = CommandManager.Instance;
        }

        public bool CanExecute(object parameter)
        {
            // Always true: the task is created in the constructor and never cleared.
            return task != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { commandManager.RequerySuggested += value; }
            remove { commandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // Sent before Show, so the hit is recorded before the browser takes the foreground.
            Communication.Statistics.FireAndForget("http://bit.ly/taplock11_supportpage");

            task.Uri = new Uri("http://www.vendor.example/TapLock.htm");
            task.Show();
        }
    }
}
