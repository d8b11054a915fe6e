using System;

/// <summary>
/// Runs any action on a worker thread and raises OnComplete when it is done.
/// </summary>
public class ThreadAction : ThreadedJob {

	public bool isRunning = false;
	public Action action;

	public ThreadAction(Action _action) {
		action = _action;
	}

	public delegate void HandleComplete();
	//events
	public event HandleComplete OnComplete;


	protected override void ThreadFunction() {
		isRunning = true;

		// A null action still finishes the job and raises OnComplete.
		if (action != null) {
			action ();
		}
	}

	protected override void OnFinished() {
		isRunning = false;

		// This is executed by the Unity main thread when the job is finished

		if (OnComplete != null) {
			OnComplete();
		}
	}
}
