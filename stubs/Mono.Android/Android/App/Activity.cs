// Stand-in for Mono.Android (not served here): android.app.Activity and its lifecycle, driven by the device.
using System;
using Android.OS;

namespace Android.App
{
	public class Activity : Android.Content.Context
	{
		internal enum State { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

		internal State LifecycleState { get; private set; }

		public Application Application => AndroidDevice.App;

		public Android.Views.Window Window { get; } = new Android.Views.Window();

		// The intent that started the activity.
		public Android.Content.Intent Intent { get; internal set; }

		public void Finish() => AndroidDevice.Finish(this);

		public void RunOnUiThread(Action action)
		{
			if (AndroidDevice.Looper.IsCurrentThread)
				action();
			else
				AndroidDevice.Looper.Post(_ => action(), null);
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }

		// Moves the activity through the lifecycle callbacks up to target (main thread only).
		internal void Drive(State target)
		{
			while (LifecycleState != target)
			{
				switch (LifecycleState)
				{
					case State.Initialized:
						// OnCreate always gets null here, whereas Android passes a recreated
						// activity the Bundle it saved.
						OnCreate(null);
						LifecycleState = State.Created;
						break;
					case State.Created:
						if (target == State.Destroyed) { OnDestroy(); LifecycleState = State.Destroyed; break; }
						OnStart();
						LifecycleState = State.Started;
						break;
					case State.Started:
					case State.Paused:
						if (target == State.Resumed) { OnResume(); LifecycleState = State.Resumed; }
						else { OnStop(); LifecycleState = State.Stopped; }
						break;
					case State.Resumed:
						OnPause();
						LifecycleState = State.Paused;
						break;
					case State.Stopped:
						if (target == State.Destroyed) { OnDestroy(); LifecycleState = State.Destroyed; }
						else { OnRestart(); OnStart(); LifecycleState = State.Started; }
						break;
					default:
						return;
				}
			}
		}
	}
}
