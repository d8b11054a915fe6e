// Part of the add-on stand-ins (no add-on of its own): runs the add-ons' per-frame work (tweens,
// finished HTTP requests) on the engine's frame loop, and drops it when the engine host resets.
using System;
using System.Collections.Generic;
using UnityEngine;

static class AddonFrameLoop
{
	static readonly List<Func<bool>> jobs = new List<Func<bool>>();

	static AddonFrameLoop()
	{
		EngineHost.FrameUpdate += Update;
		EngineHost.Resetting += jobs.Clear;
	}

	// job runs once a frame until it returns false.
	public static void Add(Func<bool> job)
	{
		jobs.Add(job);
	}

	// An exception (e.g. from a tween's OnComplete) is logged as the engine logs a script's, and its job ends.
	static void Update()
	{
		foreach (Func<bool> job in jobs.ToArray())
		{
			bool more;
			try { more = job(); }
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more) jobs.Remove(job);
		}
	}
}
