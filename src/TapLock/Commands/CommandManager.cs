/*
 * A lazily created singleton lets every command share one RequerySuggested event, which Fire
 * raises for all subscribers.
 */
using System;

namespace TapLock.Commands
{
	public class CommandManager : ICommandManager
	{
		public event EventHandler RequerySuggested;

		private static ICommandManager instance;
		public static ICommandManager Instance
		{
			get
			{
				// Created on first access; later calls return that same instance.
				if (instance == null) instance = new CommandManager();
				return instance;
			}
		}

		public void Fire()
		{
			if (RequerySuggested != null) RequerySuggested(this, new EventArgs());
		}
	}
}
