/*
 * Starts PhoneHost.dll under dotnet with redirected input and output and splits its output into
 * screens at each empty line. Tests send input lines and wait for a screen that meets a condition.
 * A single read index walks the screen list, so each wait continues after the screen the previous
 * wait returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit.Sdk;

namespace TapLock.Tests
{
	// A fresh TapLock started by PhoneHost as the start command starts it, in its own isolated storage,
	// with its web proxy on this machine; reads the screens it prints
	sealed class Phone : IDisposable
	{
		readonly Process process;
		readonly List<string> screens = new List<string>();
		readonly StringBuilder screen = new StringBuilder();
		int read;

		public Phone(string proxy = "http://127.0.0.1:9", params string[] args)
		{
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"));
			foreach (var arg in args) start.ArgumentList.Add(arg);
			// Storage is set by its initializer before the constructor body runs, so the fresh
			// temporary directory already exists here.
			start.Environment["XDG_DATA_HOME"] = Storage;
			start.Environment["http_proxy"] = proxy;
			process = Process.Start(start);
			process.OutputDataReceived += (s, e) =>
			{
				lock (screens)
				{
					// Show ends each screen with an empty line; the end of the output also arrives
					// here with null Data and closes the partial screen.
					if (!string.IsNullOrEmpty(e.Data)) screen.AppendLine(e.Data);
					else
					{
						screens.Add(screen.ToString());
						screen.Clear();
					}
				}
			};
			process.BeginOutputReadLine();
		}

		public string Storage { get; } = Directory.CreateTempSubdirectory().FullName;

		public void Send(params string[] lines)
		{
			foreach (var line in lines) process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		public void Tap(params int[] locks)
		{
			Send(locks.Select(n => "tap Lock" + n).ToArray());
		}

		public string WaitFor(string text)
		{
			return WaitFor(s => s.Contains(text));
		}

		// The first screen from the last one waited for on that meets the condition; the screen is shown again meanwhile
		public string WaitFor(Func<string, bool> condition)
		{
			for (var deadline = DateTime.Now.AddSeconds(30); DateTime.Now < deadline; Thread.Sleep(50))
			{
				lock (screens)
					for (; read < screens.Count; read++)
						if (condition(screens[read])) return screens[read++];
				// An empty line makes PhoneHost run an action that matches nothing and then Show,
				// so a new screen arrives even when nothing changes.
				if (!process.HasExited) Send("");
			}
			// Gives up after 30 seconds, quoting the last screen received.
			throw new XunitException("no such screen; the last: " + screens.LastOrDefault());
		}

		public List<string> Watch(TimeSpan time)
		{
			var seen = new List<string>();
			var until = DateTime.Now + time;
			// Keeps every screen up to and including the first one after the deadline.
			WaitFor(s =>
			{
				seen.Add(s);
				return DateTime.Now > until;
			});
			return seen;
		}

		// The end of the input: the exit code
		public int Close()
		{
			if (!process.HasExited) process.StandardInput.Close();
			// The parameterless WaitForExit also waits until the redirected output has been read
			// to its end, so Output is complete afterwards.
			if (process.WaitForExit(30000)) process.WaitForExit();
			return process.ExitCode;
		}

		public string Output
		{
			// Includes the unfinished screen, such as a last line with no empty line after it.
			get { lock (screens) return string.Concat(screens) + screen; }
		}

		public void Dispose()
		{
			if (!process.HasExited) process.Kill();
			Directory.Delete(Storage, true);
		}
	}
}
