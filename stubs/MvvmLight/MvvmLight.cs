// Stand-in for MVVM Light (GalaSoft.MvvmLight and its Extras), which no registry serves here: only the members
// TapLock calls. SimpleIoc hands CommonServiceLocator's lookups on to the instances it builds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Interactivity;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

namespace GalaSoft.MvvmLight.Messaging
{
	public class Messenger
	{
		/// <summary>
		/// Recipients and actions are held by strong references, so a registration keeps its
		/// recipient alive until Unregister; MVVM Light's Messenger holds them through weak
		/// references.
		/// </summary>
		readonly List<Tuple<object, object, Delegate>> registrations = new List<Tuple<object, object, Delegate>>();

		public static Messenger Default { get; } = new Messenger();

		// Each registration is kept: registering again adds another action
		public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
		{
			lock (registrations) registrations.Add(Tuple.Create(recipient, token, (Delegate)action));
		}

		public void Unregister<TMessage>(object recipient, object token)
		{
			lock (registrations) registrations.RemoveAll(r => r.Item1 == recipient && Equals(r.Item2, token) && r.Item3 is Action<TMessage>);
		}

		public void Send<TMessage>(TMessage message, object token)
		{
			Tuple<object, object, Delegate>[] receivers;
			lock (registrations) receivers = registrations.Where(r => Equals(r.Item2, token) && r.Item3 is Action<TMessage>).ToArray();
			foreach (var receiver in receivers) ((Action<TMessage>)receiver.Item3)(message);
		}
	}
}

namespace GalaSoft.MvvmLight.Command
{
	public class RelayCommand : ICommand
	{
		readonly Action execute;

		/// <summary>
		/// No null check here, unlike MVVM Light's RelayCommand, which throws ArgumentNullException
		/// for a null action; here a null only fails when Execute runs.
		/// </summary>
		public RelayCommand(Action execute)
		{
			this.execute = execute;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			execute();
		}
	}

	// Executes the command when its trigger's event is raised, with the event's args when asked to
	public class EventToCommand : TriggerAction
	{
		public ICommand Command { get; set; }
		public bool PassEventArgsToCommand { get; set; }

		protected override void Invoke(object parameter)
		{
			var argument = PassEventArgsToCommand ? parameter : null;
			if (Command != null && Command.CanExecute(argument)) Command.Execute(argument);
		}
	}
}

namespace GalaSoft.MvvmLight.Ioc
{
	// Builds each registered type once, and hands that instance out after
	public class SimpleIoc : ServiceLocatorImplBase
	{
		readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

		public static SimpleIoc Default { get; } = new SimpleIoc();

		public void Register<TClass>()
		{
			lock (instances) instances[typeof(TClass)] = null;
		}

		protected override object DoGetInstance(Type serviceType, string key)
		{
			lock (instances) return instances[serviceType] ?? (instances[serviceType] = Activator.CreateInstance(serviceType));
		}

		protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
		{
			return new[] { DoGetInstance(serviceType, null) };
		}
	}
}
