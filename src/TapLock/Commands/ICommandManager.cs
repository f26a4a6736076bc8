/*
 * Lets command types receive re-evaluation notifications through RequerySuggested.
 */
using System;

namespace TapLock.Commands
{
	public interface ICommandManager
	{
		event EventHandler RequerySuggested;
	}
}
