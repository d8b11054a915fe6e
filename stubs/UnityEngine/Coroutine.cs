// Stand-in for the Unity engine API: coroutines and what they yield (Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction).
using System;
using System.Collections;

namespace UnityEngine
{
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame { }

	// Yielded, it is stepped as a nested routine: it waits while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		IEnumerator _routine;
		internal bool done;
		internal int lastStepFrame;
		float _resumeTime;
		internal bool atEndOfFrame;
		Coroutine _child, _waiter;

		internal static Coroutine Begin(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, _routine = routine };
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}

		// Whether the routine may go on in the frame loop's coroutine phase.
		internal bool Ready()
		{
			if (done || atEndOfFrame || lastStepFrame == EngineHost.frameCount) return false;
			if (_child != null) return _child.done;
			return Time.time >= _resumeTime;
		}

		internal void Step()
		{
			lastStepFrame = EngineHost.frameCount;
			atEndOfFrame = false;
			_child = null;
			_resumeTime = 0;
			try
			{
				if (!_routine.MoveNext())
				{
					Finish();
					return;
				}
			}
			catch (Exception e)
			{
				EngineHost.LogException(e);
				Finish();
				return;
			}
			var current = _routine.Current;
			if (current is WaitForSeconds w) _resumeTime = Time.time + w.seconds;
			else if (current is WaitForEndOfFrame) atEndOfFrame = true;
			else if (current is Coroutine c) _child = c;
			else if (current is IEnumerator e) _child = Begin(owner, e);
			if (_child != null) _child._waiter = this;
		}

		// A routine waiting on this one goes on at once.
		void Finish()
		{
			done = true;
			if (_waiter != null && _waiter._child == this && !_waiter.done && _waiter.lastStepFrame != EngineHost.frameCount) _waiter.Step();
		}
	}
}
