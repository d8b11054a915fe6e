using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs ThreadFunction on a worker thread. The owner polls Update on the main thread, which runs
/// OnFinished once, after the thread is done, and from then on returns true.
/// </summary>
public class ThreadedJob {

	private readonly object _handle = new object();
	private bool _isDone;
	private bool _finished;

	public bool IsDone {
		get { lock (_handle) { return _isDone; } }
		private set { lock (_handle) { _isDone = value; } }
	}

	public void Start() {
		Thread thread = new Thread(Run);
		thread.IsBackground = true;
		thread.Start();
	}

	protected virtual void ThreadFunction() { }

	protected virtual void OnFinished() { }

	public bool Update() {
		if (!IsDone) {
			return false;
		}
		if (!_finished) {
			_finished = true;
			OnFinished();
		}
		return true;
	}

	void Run() {
		// As in the engine, an exception on a worker thread is logged and ends only that thread.
		try {
			ThreadFunction();
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
		IsDone = true;
	}
}
