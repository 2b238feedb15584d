// Stand-in for Mono.Android (not served here): the main looper, one dedicated thread with a SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
	/// <summary>
	/// Runs posted callbacks in order on one background thread. A callback that throws is passed to
	/// onUnhandled and the loop carries on, whereas on Android an uncaught exception on the main
	/// thread ends the app.
	/// </summary>
	sealed class MainLooper : SynchronizationContext
	{
		readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
		readonly Thread thread;

		internal MainLooper(Action<Exception> onUnhandled)
		{
			thread = new Thread(() =>
			{
				SetSynchronizationContext(this);
				foreach (var (callback, state) in queue.GetConsumingEnumerable())
				{
					try
					{
						callback(state);
					}
					catch (Exception ex)
					{
						onUnhandled(ex);
					}
				}
			})
			{ IsBackground = true, Name = "main" };
			thread.Start();
		}

		internal bool IsCurrentThread => Thread.CurrentThread == thread;

		public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsCurrentThread)
			{
				d(state);
				return;
			}
			ExceptionDispatchInfo error = null;
			using var done = new ManualResetEventSlim();
			Post(_ =>
			{
				try { d(state); }
				catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
				finally { done.Set(); }
			}, null);
			done.Wait();
			error?.Throw();
		}

		public override SynchronizationContext CreateCopy() => this;
	}
}
