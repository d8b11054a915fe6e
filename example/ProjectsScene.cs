/*
 * Three console checks of the project-loading code. Run points the engine at a persistent folder
 * and lets AssetManager load it. It prints each pool, each theme and the palette size, then
 * compares snapshots of the folder from before and after to report project folders that were
 * deleted, added or rewritten. Brains and Threads poll their jobs from the main thread until each
 * reports completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Saved projects: `projects` runs the AssetManager over a persistent folder, `brains` the brain
/// job, `thread` a ThreadAction and a Job.
/// </summary>
static class ProjectsScene
{
	public static int Run(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: projects <persistent folder>"); return 1; }
		EngineHost.Reset();
		EngineHost.SetPaths(Path.GetFullPath(args[0]), Scene.AssetsPath);
		// The first snapshot is taken before AssetManager exists, so the comparison covers every
		// file its jobs write.
		Dictionary<string, string> before = Snapshot(args[0]);

		GameObject go = new GameObject("AssetManager");
		go.SetActive(false);
		AssetManager am = go.AddComponent<AssetManager>();
		go.SetActive(true);
		// Waits fifteen seconds here, instead of Scene.Wait's default of ten.
		if (!Scene.Wait(() => am.templatesLoaded, 15)) { Console.WriteLine("timed out"); return 1; }
		Console.WriteLine("templatesLoaded after " + Time.frameCount + " frames");

		Print("boardPool", am.boardPool);
		Print("animationPool", am.animationPool);
		Print("megaBoardPool", am.megaBoardPool);
		Print("characterPool", am.characterPool);
		Print("gamePool", am.gamePool);
		Print("levelPool", am.levelPool);
		Print("defaultCharacterAnimations", am.defaultCharacterAnimations);
		ThemeType[] types = Enum.GetValues(typeof(ThemeType)) as ThemeType[];
		// themes[i] is paired with the i-th ThemeType value as Enum.GetValues returns them, sorted
		// by value; null entries print as "null".
		for (int i = 0; i < types.Length; i++)
			Console.WriteLine("theme " + types[i] + ": " + string.Join(", ", am.themes[i].Select(kv => kv.Key + "=" + (kv.Value == null ? "null" : kv.Value.GetType().Name))));
		Console.WriteLine("orderedPalette: " + am.orderedPalette.Length + " colours");

		Dictionary<string, string> after = Snapshot(args[0]);
		// A folder only in the first snapshot was deleted, and one only in the second was added.
		// One in both whose joined file text differs was rebuilt.
		foreach (string dir in before.Keys.Where(d => !after.ContainsKey(d))) Console.WriteLine("deleted " + dir);
		foreach (string dir in after.Keys.Where(d => !before.ContainsKey(d))) Console.WriteLine("added " + dir);
		foreach (string dir in after.Keys.Where(d => before.ContainsKey(d) && before[d] != after[d])) Console.WriteLine("rebuilt " + dir);
		return 0;
	}

	public static int Brains(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: brains <persistent folder>"); return 1; }
		EngineHost.Reset();
		EngineHost.SetPaths(Path.GetFullPath(args[0]), Scene.AssetsPath);
		BatchBrainJob job = new BatchBrainJob();
		job.OnComplete += (pool, tags) => {
			Print("brainPool", pool);
			Console.WriteLine("tags: " + string.Join(", ", tags));
		};
		job.Start();
		while (!job.Update()) Thread.Sleep(5);
		return 0;
	}

	public static int Threads(string[] args)
	{
		// The main thread's ID is printed first, so the later thread IDs show where each piece
		// ran.
		int main = Thread.CurrentThread.ManagedThreadId;
		Console.WriteLine("main thread " + main);
		ThreadAction action = new ThreadAction(() => Console.WriteLine("action runs on thread " + Thread.CurrentThread.ManagedThreadId));
		action.OnComplete += () => Console.WriteLine("ThreadAction OnComplete on thread " + Thread.CurrentThread.ManagedThreadId);
		Job job = new Job();
		job.inData = new Vector3[] { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, -1) };
		DateTime start = DateTime.Now;
		action.Start();
		job.Start();
		bool actionDone = false, jobDone = false;
		// Each job is polled until it first reports back, and only that poll number is printed;
		// the loop sleeps 1 ms between rounds.
		for (int poll = 1; !(actionDone && jobDone); poll++)
		{
			if (!actionDone && action.Update()) { actionDone = true; Console.WriteLine("ThreadAction reported back at poll " + poll); }
			// inData[0] is printed after completion to show what the job left in the first vector.
			if (!jobDone && job.Update()) { jobDone = true; Console.WriteLine("Job reported back at poll " + poll + " after " + (int)(DateTime.Now - start).TotalMilliseconds + " ms on thread " + Thread.CurrentThread.ManagedThreadId + ", inData[0] = " + job.inData[0]); }
			Thread.Sleep(1);
		}
		return 0;
	}

	static void Print<T>(string name, Dictionary<string, T> pool) where T : BloxelProject
	{
		Console.WriteLine(name + ": " + pool.Count);
		foreach (KeyValuePair<string, T> kv in pool)
			Console.WriteLine("  " + kv.Key + (kv.Key == kv.Value.ID() ? "" : " (" + kv.Value.ID() + ")") + " [" + string.Join(", ", kv.Value.tags) + "]");
	}

	// Every project folder under the persistent folder, with its files' text.
	static Dictionary<string, string> Snapshot(string root)
	{
		Dictionary<string, string> dirs = new Dictionary<string, string>();
		// A missing root gives an empty snapshot.
		if (!Directory.Exists(root)) return dirs;
		// The scan goes two levels deep: each kind folder under the root, then each project folder
		// inside it, keyed by its path relative to the root.
		foreach (string kind in Directory.GetDirectories(root))
			foreach (string dir in Directory.GetDirectories(kind))
				dirs[Path.GetRelativePath(root, dir)] = string.Join("\n", Directory.GetFiles(dir).OrderBy(f => f).Select(File.ReadAllText));
		return dirs;
	}
}
