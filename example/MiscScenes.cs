/*
 * Each public method here is one command-line scene. It resets the engine, builds the components
 * it needs on new game objects, drives them by direct calls, simulated input or frames, and prints
 * what can be seen. The objects are mostly kept inactive until every field is assigned, so awake
 * and start logic finds those fields set. Px formats one texel for these prints. Visualizer reuses
 * the capture scene from CaptureScene.Build, and Http points BestHTTP's proxy at a loopback
 * listener so that one outgoing request can be seen.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using BestHTTP;
using DiscoCapture;
using OpenCVForUnity;
using PaletteLookup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The remaining scenes; each prints what its job produced.
/// </summary>
static class MiscScenes
{
	static string Px(Texture2D t, int x, int y)
	{
		// The float colour is converted to 0–255 bytes before printing.
		Color32 c = t.GetPixel(x, y);
		return "(" + x + "," + y + ")=" + c.r + "," + c.g + "," + c.b + "," + c.a;
	}

	// `background [c,r=Colour ...]`: each tile a board with one block of the colour at its (0,0).
	public static int Background(string[] args)
	{
		EngineHost.Reset();
		var prefab = new GameObject("Level Background");
		prefab.SetActive(false);
		prefab.AddComponent<LevelBackground>().renderer = prefab.AddComponent<MeshRenderer>();
		var go = new GameObject("Level Background Pool");
		go.SetActive(false);
		var pool = go.AddComponent<LevelBackgroundPool>();
		(pool.poolSize, pool.poolExpansionSize, pool.prefab) = (2, 2, prefab);
		go.SetActive(true);

		var level = new BloxelLevel(new BloxelBoard(false), false);
		foreach (string arg in args)
		{
			var board = new BloxelBoard(false);
			// Each argument has the form "c,r=Colour". The colour name is parsed without regard to
			// case, and the location text goes through GridLocation's explicit conversion from
			// string. If a location repeats, the later board replaces the earlier one.
			board.blockColors[0, 0] = Enum.Parse<BlockColor>(arg.Split('=')[1], true);
			level.backgroundTiles[(GridLocation)arg.Split('=')[0]] = board;
		}
		pool.Spawn();
		pool.Spawn();
		LevelBackground background = pool.Spawn();
		Console.WriteLine("spawned 3 from a pool of 2 growing by 2: " + pool.pool.Count + " left");
		background.InitForLevel(level);
		Texture2D t = background.backgroundTexture;
		foreach (var tile in level.backgroundTiles)
			Console.WriteLine("tile " + tile.Key + ": " + Px(t, tile.Key.c * 13, tile.Key.r * 13) + " " + Px(t, tile.Key.c * 13 + 1, tile.Key.r * 13));
		foreach (var tile in level.backgroundTiles)
		{
			// Only the first tile is used, because the loop breaks at once. Its board is drawn at
			// 12,12, whose corner texel is 12 × 13 = 156, and it is read back before the tile's
			// own location is erased.
			background.SetPixelsAtLocation(tile.Value, new GridLocation(12, 12));
			string set = Px(t, 156, 156);
			background.ErasePixelsAtLocation(tile.Key);
			Console.WriteLine("set at 12,12: " + set + ", erased " + tile.Key + ": " + Px(t, tile.Key.c * 13, tile.Key.r * 13));
			break;
		}
		background.Despawn();
		Console.WriteLine("despawned: " + pool.pool.Count + " in the pool, active " + background.gameObject.activeSelf);
		return 0;
	}

	// `burst <burstCount> <burstLifetime>`
	public static int Burst(string[] args)
	{
		EngineHost.Reset();
		var sound = Scene.Add<SoundManager>("Sound Manager");
		sound.endInvincibilitySFX = new AudioClip { name = "endInvincibility" };
		var go = new GameObject("Invincibility Burst");
		go.SetActive(false);
		var burst = go.AddComponent<InvincibilityParticleBurstController>();
		burst.particleSystem = go.AddComponent<ParticleSystem>();
		(burst.burstCount, burst.burstLifetime) = (int.Parse(args[0]), float.Parse(args[1]));

		burst.BeginInvincibility();
		EngineHost.RunFrames(30);
		Console.WriteLine("invincible: active " + go.activeSelf + ", updating " + burst.enabled);
		burst.EndInvincibility();
		// The time at the end is noted so that the delay until the object hides can be measured.
		float end = Time.time;
		Console.WriteLine("ended: " + burst.particleSystem.particleCount + " particles, sounds " + string.Join(",", sound.played.ConvertAll(c => c.name)));
		EngineHost.RunUntil(() => !go.activeSelf, 100000);
		Console.WriteLine("hidden " + (Time.time - end).ToString("0.000") + " s after the end");
		burst.BeginInvincibility();
		// A second begin is followed at once by an immediate end, with no frames between them. The
		// sound count shows whether that end adds to the played list.
		burst.EndInvincibility(true);
		Console.WriteLine("immediate end: active " + go.activeSelf + ", " + burst.particleSystem.particleCount + " particles, sounds " + sound.played.Count);
		return 0;
	}

	// `prefs <persistent folder> <key> <value> <password>`
	public static int Prefs(string[] args)
	{
		EngineHost.Reset();
		EngineHost.SetPaths(args[0], args[0]);
		string key = args[1], password = args[3];
		SecurePlayerPrefs.SetString(key, args[2], password);
		// The plain PlayerPrefs check under the same key shows whether the secure store keeps its
		// value under some other key.
		Console.WriteLine("has key: " + SecurePlayerPrefs.HasKey(key) + ", under the plain key: " + PlayerPrefs.HasKey(key));
		// A wrong password is made by adding "x" to the right one.
		Console.WriteLine("read back: " + SecurePlayerPrefs.GetString(key, password) + ", with a wrong password: '" + SecurePlayerPrefs.GetString(key, password + "x") + "'");
		Console.WriteLine("a missing key with a default: " + SecurePlayerPrefs.GetString(key + "-missing", "default", password));
		SecurePlayerPrefs.DeleteKey(key, password);
		Console.WriteLine("after delete, has key: " + SecurePlayerPrefs.HasKey(key));
		return 0;
	}

	/// <summary>
	/// These native entry points are read directly, so the state printed is the native side's state
	/// and not the managed wrapper's view of it.
	/// </summary>
	[DllImport("__Internal")] static extern int _cameraSessionState();
	[DllImport("__Internal")] static extern double _cameraExposureValue();

	// `native <platform>`
	public static int Native(string[] args)
	{
		EngineHost.Reset();
		// The platform name must match a RuntimePlatform member exactly, because this overload is
		// case-sensitive.
		EngineHost.SetPlatform(Enum.Parse<RuntimePlatform>(args[0]));
		var first = Scene.Add<iOSNativeInterface>("Native Interface");
		var second = Scene.Add<iOSNativeInterface>("Native Interface 2");
		EngineHost.RunFrame();
		// After one frame, the check shows which of the two instances survived; Unity's equality
		// reports a destroyed object as null.
		Console.WriteLine("instance is the first: " + (iOSNativeInterface.instance == first) + ", second destroyed: " + (second == null));
		string[] states = { "closed", "open", "playing", "paused", "stopped" };
		iOSNativeInterface.openCameraSession();
		// The native state code is used as an index into states, so the codes 0 to 4 map to those
		// five words.
		Console.Write("native session: " + states[_cameraSessionState()]);
		iOSNativeInterface.PlayCameraSession();
		Console.Write(", " + states[_cameraSessionState()]);
		iOSNativeInterface.PauseCameraSession();
		Console.Write(", " + states[_cameraSessionState()]);
		iOSNativeInterface.stopCameraSession();
		iOSNativeInterface.SetExposureValue(0.25);
		Console.WriteLine(", " + states[_cameraSessionState()] + "; exposure " + _cameraExposureValue());
		first.setCameraStatus("true");
		Console.Write("status after \"true\": " + first.getCameraStatus());
		first.setCameraStatus("no");
		Console.WriteLine(", after \"no\": " + first.getCameraStatus());
		return 0;
	}

	// `http`: BestHTTP's proxy points at a listener here; it reads the request line, answers 502, closes.
	public static int Http(string[] args)
	{
		EngineHost.Reset();
		// Port 0 lets the system pick a free port; the chosen port is then read back for the proxy
		// address.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		HTTPManager.Proxy = new HTTPProxy(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
		// Accepts exactly one connection, keeps its first line, which is the request line, answers
		// 502 with an empty body and closes.
		var received = System.Threading.Tasks.Task.Run(() =>
		{
			using (TcpClient client = listener.AcceptTcpClient())
			{
				string line = new StreamReader(client.GetStream()).ReadLine();
				client.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\n\r\n"));
				return line;
			}
		});
		// The scene is added only after the listener and proxy are in place, so its first request
		// can reach them.
		Scene.Add<HttpSceneController>("Http Scene");
		// Wait reports whether the condition came true, and that result becomes the exit code.
		bool done = Scene.Wait(() => received.IsCompleted);
		listener.Stop();
		Console.WriteLine(done ? "the local listener received: " + received.Result : "no request reached the listener");
		return done ? 0 : 1;
	}

	// `visualizer <board photo>`: the capture flow classifies the photo, then R reclassifies and redraws.
	public static int Visualizer(string[] args)
	{
		EngineHost.Reset();
		EngineHost.SetPaths(Path.GetTempPath(), Scene.AssetsPath);
		EngineHost.SetCameraImages(Path.GetFullPath(args[0]));
		var controller = CaptureScene.Build();
		bool complete = false;
		controller.OnCaptureEvent += e => complete |= e == CaptureEvent.ProcessComplete;
		// If there is still no board after 40 frames, the scene gives up.
		if (!EngineHost.RunUntil(() => complete, 40))
		{
			Console.WriteLine("no board found");
			return 2;
		}
		// Processing is switched off before the visualizer is added and more frames run.
		controller.shouldProcess = false;

		var go = new GameObject("Color Visualizer");
		go.SetActive(false);
		var visualizer = go.AddComponent<ColorVisualizer>();
		visualizer.uiRawImage = go.AddComponent<RawImage>();
		go.SetActive(true);
		EngineHost.PressKey(KeyCode.R);
		EngineHost.RunFrame();
		// Block (c, r) is drawn at (4 + 3c, 4 + 3r); each letter is the block colour of the pixel drawn.
		for (int r = 12; r >= 0; r--)
		{
			var row = new char[13];
			for (int c = 0; c < 13; c++)
				row[c] = "ROYGBPKW."[Array.IndexOf(ColorVisualizer.blockColorArrayRGB, visualizer.texture.GetPixel(4 + c * 3, 4 + r * 3))];
			Console.WriteLine(new string(row));
		}
		return 0;
	}

	// `debugwindow <image>`
	public static int DebugWindow(string[] args)
	{
		EngineHost.Reset();
		var image = new Texture2D(2, 2);
		// LoadImage resizes the 2×2 texture to the photo's own size.
		image.LoadImage(File.ReadAllBytes(args[0]));
		// The Mat takes its rows from the height and its columns from the width, with four 8-bit
		// channels, to match the RGBA texture.
		var mat = new Mat(image.height, image.width, CvType.CV_8UC4);
		Utils.fastTexture2DToMat(image, mat);
		var go = new GameObject("Debug Window");
		go.SetActive(false);
		go.AddComponent<RectTransform>();
		var window = go.AddComponent<ProcessorDebugWindow>();
		window.uiDisplayImage = Scene.Add<RawImage>("Display");
		window.uiDropdown = Scene.Add<Dropdown>("Op");
		(window.uiButtonAdd, window.uiButtonSubtract) = (Scene.Add<Button>("Add"), Scene.Add<Button>("Subtract"));
		go.SetActive(true);
		EngineHost.RunFrame();

		window.UpdateDisplay(mat);
		var shown = (Texture2D)window.uiDisplayImage.texture;
		int w = shown.width - 1, h = shown.height - 1;
		// The shown texture's far corner is also used to sample the source image, so the two
		// corner pairs can be compared directly.
		Console.WriteLine("window " + window.selfTransform.sizeDelta + ", " + window.uiDropdown.options.Count + " ops; shown " + Px(shown, 0, 0) + " " + Px(shown, w, h) + ", image " + Px(image, 0, 0) + " " + Px(image, w, h));
		window.uiButtonAdd.onClick.Invoke();
		window.uiButtonAdd.onClick.Invoke();
		window.uiButtonSubtract.onClick.Invoke();
		Console.WriteLine("scale after up, up, down: " + window.selfTransform.localScale.x.ToString("0.0"));
		// The engine's order for a drag released over the window: begin, drag, the click, end.
		window.OnBeginDrag(new PointerEventData());
		window.OnDrag(new PointerEventData { delta = new Vector2(30, -12) });
		window.OnPointerClick(new PointerEventData());
		window.OnEndDrag(new PointerEventData());
		EngineHost.RunFrame();
		// Unity equality reports a destroyed window as null, so "open" tells whether the click
		// closed it.
		Console.Write("dragged to " + window.selfTransform.anchoredPosition + ", open " + (window != null));
		window.OnPointerClick(new PointerEventData());
		EngineHost.RunFrame();
		Console.WriteLine("; clicked, open " + (window != null));

		var managerGo = new GameObject("Processor Debug Manager");
		managerGo.SetActive(false);
		var manager = managerGo.AddComponent<ProcessorDebugManager>();
		manager.uiButtonCreate = Scene.Add<Button>("Create");
		managerGo.SetActive(true);
		var first = Scene.Add<ClassifierDebugManager>("Classifier Debug");
		var second = Scene.Add<ClassifierDebugManager>("Classifier Debug 2");
		EngineHost.RunFrame();
		// Both debug-manager setups are tested after one frame: whether the processor manager and
		// its button survived waking, and which of the two classifier managers stays as the
		// instance.
		Console.WriteLine("processor debug manager woken: destroyed " + (manager == null) + ", create button destroyed " + (manager.uiButtonCreate == null)
			+ "; classifier debug managers: first kept " + (ClassifierDebugManager.Instance == first && first != null) + ", second destroyed " + (second == null));
		return 0;
	}

	// `palette <atlas size> <overflow atlas size>`
	public static int Palette(string[] args)
	{
		EngineHost.Reset();
		var go = new GameObject("Color Replacement Test");
		go.SetActive(false);
		var test = go.AddComponent<ColorReplacementTest>();
		(test.originalImage, test.colorReplacementImage) = (Scene.Add<RawImage>("Original"), Scene.Add<RawImage>("Replacement"));
		int size = int.Parse(args[0]), overflow = int.Parse(args[1]);
		// Both atlases are one-byte Alpha8 textures, square, with the sizes given on the command
		// line.
		test.atlasTexture = new Texture2D(size, size, TextureFormat.Alpha8, false);
		test.atlasOverlfowTexture = new Texture2D(overflow, overflow, TextureFormat.Alpha8, false);
		go.SetActive(true);

		var original = (Texture2D)test.originalImage.texture;
		// For an Alpha8 texture, the alpha byte of each texel is its stored value, printed here as
		// an index.
		Console.WriteLine("original " + original.width + "x" + original.height + " " + original.format + ", indices: " + string.Join(" ", Array.ConvertAll(original.GetPixels32(), c => c.a)));
		Console.WriteLine("the replacement image shows it too: " + (test.colorReplacementImage.texture == original));
		Console.WriteLine("atlas " + size + " " + Px(test.atlasTexture, size - 1, size - 1) + ", overflow atlas " + overflow + " " + Px(test.atlasOverlfowTexture, overflow - 1, overflow - 1));
		return 0;
	}
}
