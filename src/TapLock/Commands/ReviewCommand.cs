/*
 * Command that opens the Marketplace review page for the app through MarketplaceReviewTask;
 * CanExecuteChanged subscriptions are forwarded to the shared CommandManager's RequerySuggested
 * event, so bound controls re-query whenever that manager signals.
 */
using System;
using System.Windows.Input;
using TapLock.Commands;
using Microsoft.Phone.Tasks;


namespace TapLock.Commands
{
	/// <summary>
	/// This Command is used to navigate to review on Marketplace
	/// </summary>
    public class ReviewCommand : ICommand
    {
        private ICommandManager commandManager;
        private MarketplaceReviewTask task;

        /// <summary>
        /// Initializes a new instance of the ReviewCommand class.
        /// </summary>
        public ReviewCommand()
        {
            task = new MarketplaceReviewTask();
            commandManager = CommandManager.Instance;
        }

        public bool CanExecute(object parameter)
        {
            // Always true, since the constructor always creates the task and nothing clears it.
            return task != null;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are held by the singleton manager.
            add { commandManager.RequerySuggested += value; }
            remove { commandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            task.Show();
        }
    }
}
