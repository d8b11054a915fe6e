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
	private bool _aborted;
	private Thread _thread;

	public bool IsDone {
		get { lock (_handle) { return _isDone; } }
		set { lock (_handle) { _isDone = value; } }
	}

	public virtual void Start() {
		IsDone = false;
		_finished = false;
		_aborted = false;
		_thread = new Thread(Run);
		_thread.IsBackground = true;
		_thread.Start();
	}

	/// <summary>
	/// A running thread cannot be stopped from outside, so an aborted job is left to end on its own
	/// and its OnFinished never runs.
	/// </summary>
	public virtual void Abort() {
		_aborted = true;
	}

	protected virtual void ThreadFunction() { }

	protected virtual void OnFinished() { }

	public virtual bool Update() {
		if (_aborted || !IsDone) {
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
