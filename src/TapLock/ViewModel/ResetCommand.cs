/*
 * Command that clears the entered combination by calling MainViewModel.ResetPassword;
 * CanExecuteChanged subscriptions are forwarded to the shared CommandManager's RequerySuggested
 * event.
 */
using System.Windows.Input;
using TapLock.Commands;
using System;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using Microsoft.Devices;
using System.Windows;


namespace TapLock.ViewModel
{
	/// <summary>
	/// This Command is used to reset the entered combination
	/// </summary>
    public class ResetCommand : ICommand
    {
        private ICommandManager commandManager;
        private MainViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the ResetCommand class.
        /// </summary>
        public ResetCommand(MainViewModel viewModel)
        {
            this.viewModel = viewModel;
            commandManager = CommandManager.Instance;
        }

        public bool CanExecute(object parameter)
        {
            // True whenever a view model was passed in; a null argument disables the command
            // instead of failing in Execute.
            return viewModel != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { commandManager.RequerySuggested += value; }
            remove { commandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // All reset logic lives in the view model; the command parameter is ignored.
            viewModel.ResetPassword();
        }
    }
}
