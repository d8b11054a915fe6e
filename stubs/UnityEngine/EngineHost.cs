// Stand-in for the Unity engine's player loop: the host-facing part (not engine API) through which a
// program or test plays the engine's role: frames, input, paths, the camera's image files, resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float FrameTime = 1f / 60f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<WebCamTexture> webCams = new List<WebCamTexture>();
		internal static string[] cameraImages = new string[0];
		internal static int frameCount;

		// Exceptions thrown by scripts: the engine logs them and goes on with the frame.
		public static readonly List<Exception> Errors = new List<Exception>();

		// Per-frame work of the add-ons (e.g. tweens): runs after the scripts' Update, before coroutines.
		public static event Action FrameUpdate;

		// Runs at the end of Reset, for add-ons to drop their state.
		public static event Action Resetting;

		public static void Reset()
		{
			foreach (var g in objects.ToArray())
				if (g.transform.parent == null) g.DestroyNow();
			objects.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			foreach (var cam in webCams.ToArray()) cam.Stop();
			cameraImages = new string[0];
			frameCount = 0;
			Time.time = 0;
			Time.deltaTime = 0;
			Input.held.Clear();
			Input.pressed.Clear();
			Input.downThisFrame.Clear();
			Resources.registered.Clear();
			RenderTexture.active = null;
			PlayerPrefs.Forget();
			Errors.Clear();
			if (Resetting != null) Resetting();
		}

		public static void RunFrame()
		{
			frameCount++;
			Time.deltaTime = FrameTime;
			Time.time = frameCount * FrameTime;
			Input.downThisFrame.Clear();
			Input.downThisFrame.UnionWith(Input.pressed);
			Input.pressed.Clear();
			foreach (var cam in webCams.ToArray()) cam.NextFrame();

			RunStarts();
			SendAll("Update");
			if (FrameUpdate != null) FrameUpdate();
			foreach (var c in coroutines.ToArray())
				if (c.Ready()) c.Step();
			SendAll("LateUpdate");
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.atEndOfFrame) c.Step();
			coroutines.RemoveAll(c => c.done);

			var destroy = pendingDestroy.ToArray();
			pendingDestroy.Clear();
			foreach (var o in destroy)
			{
				if (o is GameObject g) g.DestroyNow();
				else if (o is Component c) GameObject.DestroyComponent(c);
				else o.destroyed = true;
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		// Runs frames until done() holds (checked before each frame); false if maxFrames ran out first.
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				RunFrame();
			}
			return done();
		}

		static void SendAll(string message)
		{
			foreach (var mb in Live())
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Send(message);
		}

		// Start runs once, before the first Update, for every awake, enabled behaviour on an active object;
		// also for those added by another's Start.
		static void RunStarts()
		{
			while (true)
			{
				// Nor for one whose object is already marked for destruction (Destroy in Awake).
				var pending = Live().Where(mb => !mb.started && !pendingDestroy.Contains(mb) && !pendingDestroy.Contains(mb.gameObject)).ToList();
				if (pending.Count == 0) return;
				foreach (var mb in pending)
				{
					if (mb.started || !mb.isActiveAndEnabled || mb.destroyed) continue;
					mb.started = true;
					var routine = mb.Send("Start") as System.Collections.IEnumerator;
					if (routine != null) mb.StartCoroutine(routine);
				}
			}
		}

		// Awake, enabled behaviours on active objects, in creation order; Update and LateUpdate
		// only reach those that have started.
		static List<MonoBehaviour> Live()
		{
			var list = new List<MonoBehaviour>();
			foreach (var g in objects.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				foreach (var c in g.components.ToArray())
					if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed) list.Add(mb);
			}
			return list;
		}

		public static void SetPaths(string persistentDataPath, string dataPath)
		{
			Application.persistentDataPath = persistentDataPath;
			Application.dataPath = dataPath;
		}

		public static void SetPlatform(RuntimePlatform platform) { Application.platform = platform; }
		public static void SetDeviceModel(string deviceModel) { SystemInfo.deviceModel = deviceModel; }

		// GetKeyDown is true in the first frame after the press; GetKey until the release.
		public static void PressKey(KeyCode key)
		{
			Input.held.Add(key);
			Input.pressed.Add(key);
		}

		public static void ReleaseKey(KeyCode key) { Input.held.Remove(key); }

		// The image files (PNG/JPEG) the camera serves in turn, one per frame while playing.
		public static void SetCameraImages(params string[] paths) { cameraImages = paths; }

		public static void RegisterResource(string path, Object obj) { Resources.registered[path] = obj; }

		// Also called from worker threads (Debug.LogException).
		internal static void LogException(Exception e)
		{
			lock (Errors) Errors.Add(e);
			Console.Error.WriteLine(e);
		}

		internal static void LogError(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
