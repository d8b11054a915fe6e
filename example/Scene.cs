using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// What the scenes share: the game's Assets folder, found from this source file's place in the
/// repository, so the scenes find it whatever the current folder and wherever the build output goes.
/// </summary>
static class Scene
{
	public static readonly string AssetsPath = Assets();

	public static T Add<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	/// <summary>
	/// Runs frames, with the requests on the network and worker threads going on in real time, until
	/// done or timeout.
	/// </summary>
	public static bool Wait(Func<bool> done, double seconds = 10)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!done()) {
			if (DateTime.UtcNow > end) return false;
			EngineHost.RunFrame();
			Thread.Sleep(1);
		}
		return true;
	}

	static string Assets([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "Assets"));
	}
}
