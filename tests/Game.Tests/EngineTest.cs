using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// Every test class's start: a reset engine, a fresh temp folder as the persistent data path and
/// the repository's Assets as the data path; the engine reset and the folder deleted at the end.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected static readonly string AssetsPath = Assets();
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineHost.Reset();
		Directory.CreateDirectory(folder);
		EngineHost.SetPaths(folder, AssetsPath);
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		Directory.Delete(folder, true);
	}

	// Frames, while requests and worker threads go on in real time, until done or the timeout.
	protected static bool Wait(Func<bool> done, double seconds = 10)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!done()) {
			if (DateTime.UtcNow > end) return false;
			EngineHost.RunFrame();
			Thread.Sleep(1);
		}
		return true;
	}

	protected static T Add<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	// Starts the job and runs frames until its Update has handed the result on.
	protected static T Run<T>(T job, double seconds = 10) where T : ThreadedJob
	{
		job.Start();
		Xunit.Assert.True(Wait(job.Update, seconds));
		return job;
	}

	static string Assets([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "Assets"));
	}
}
