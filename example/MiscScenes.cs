using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using BestHTTP;
using DiscoCapture;
using OpenCVForUnity;
using PaletteLookup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One short scene per job of issue 12: background, burst, prefs, native, http, visualizer,
/// debugwindow, palette. Each prints what the job produced.
/// </summary>
static class MiscScenes
{
	static string Px(Texture2D t, int x, int y)
	{
		Color32 c = t.GetPixel(x, y);
		return "(" + x + "," + y + ")=" + c.r + "," + c.g + "," + c.b + "," + c.a;
	}

	// `background [c,r=Colour ...]`: a level whose background tile at (c, r) is a board with one block of
	// that colour at its bottom-left, the rest blank; the pool starts with two backgrounds and grows by two.
	public static int Background(string[] args)
	{
		EngineHost.Reset();
		var prefab = new GameObject("Level Background");
		prefab.SetActive(false);
		var renderer = prefab.AddComponent<MeshRenderer>();
		prefab.AddComponent<LevelBackground>().renderer = renderer;

		var go = new GameObject("Level Background Pool");
		go.SetActive(false);
		var pool = go.AddComponent<LevelBackgroundPool>();
		pool.poolSize = 2;
		pool.poolExpansionSize = 2;
		pool.prefab = prefab;
		go.SetActive(true);

		var level = new BloxelLevel(new BloxelBoard(false), false);
		foreach (string arg in args)
		{
			string[] kv = arg.Split('=');
			var board = new BloxelBoard(false);
			board.blockColors[0, 0] = Enum.Parse<BlockColor>(kv[1], true);
			level.backgroundTiles[(GridLocation)kv[0]] = board;
		}

		LevelBackground first = pool.Spawn(), second = pool.Spawn(), background = pool.Spawn();
		Console.WriteLine("spawned 3 from a pool of 2 growing by 2: " + pool.pool.Count + " left, spawned " + background.spawned);
		background.InitForLevel(level);
		foreach (GridLocation loc in level.backgroundTiles.Keys)
			Console.WriteLine("tile " + loc + ": " + Px(background.backgroundTexture, loc.c * 13, loc.r * 13) + " " + Px(background.backgroundTexture, loc.c * 13 + 1, loc.r * 13));
		foreach (var tile in level.backgroundTiles)
		{
			background.SetPixelsAtLocation(tile.Value, new GridLocation(12, 12));
			Console.WriteLine("set tile 12,12: " + Px(background.backgroundTexture, 156, 156));
			background.ErasePixelsAtLocation(tile.Key);
			Console.WriteLine("erased tile " + tile.Key + ": " + Px(background.backgroundTexture, tile.Key.c * 13, tile.Key.r * 13));
			break;
		}
		background.Despawn();
		Console.WriteLine("despawned one: " + pool.pool.Count + " in pool, active " + background.gameObject.activeSelf);
		return 0;
	}

	// `burst <burstCount> <burstLifetime>`
	public static int Burst(string[] args)
	{
		EngineHost.Reset();
		var sound = new GameObject("Sound Manager").AddComponent<SoundManager>();
		sound.endInvincibilitySFX = new AudioClip { name = "endInvincibility" };

		var go = new GameObject("Invincibility Burst");
		go.SetActive(false);
		var burst = go.AddComponent<InvincibilityParticleBurstController>();
		burst.particleSystem = go.AddComponent<ParticleSystem>();
		burst.burstCount = int.Parse(args[0]);
		burst.burstLifetime = float.Parse(args[1]);

		burst.BeginInvincibility();
		EngineHost.RunFrames(30);
		Console.WriteLine("invincible: active " + go.activeSelf + ", updating " + burst.enabled);
		burst.EndInvincibility();
		float end = Time.time;
		Console.WriteLine("ended: " + burst.particleSystem.particleCount + " particles, sounds " + string.Join(",", sound.played.ConvertAll(c => c.name)));
		EngineHost.RunUntil(() => !go.activeSelf, 100000);
		Console.WriteLine("hidden " + (Time.time - end).ToString("0.000") + " s after the end");

		burst.BeginInvincibility();
		burst.EndInvincibility(true);
		Console.WriteLine("immediate end: active " + go.activeSelf + ", " + burst.particleSystem.particleCount + " particles, sounds " + sound.played.Count);
		return 0;
	}

	// `prefs <persistent folder> <key> <value> <password>`
	public static int Prefs(string[] args)
	{
		EngineHost.Reset();
		EngineHost.SetPaths(args[0], args[0]);
		string key = args[1], value = args[2], password = args[3];
		SecurePlayerPrefs.SetString(key, value, password);
		Console.WriteLine("has key: " + SecurePlayerPrefs.HasKey(key) + ", stored under the plain key: " + PlayerPrefs.HasKey(key));
		Console.WriteLine("read back: " + SecurePlayerPrefs.GetString(key, password));
		Console.WriteLine("with a wrong password: '" + SecurePlayerPrefs.GetString(key, password + "x") + "'");
		Console.WriteLine("missing key with default: " + SecurePlayerPrefs.GetString(key + "-missing", "default", password));
		SecurePlayerPrefs.DeleteKey(key, password);
		Console.WriteLine("after delete, has key: " + SecurePlayerPrefs.HasKey(key));
		return 0;
	}

	[DllImport("__Internal")] static extern int _cameraSessionState();
	[DllImport("__Internal")] static extern long _cameraTexturePointer();
	[DllImport("__Internal")] static extern double _cameraExposureValue();

	// `native <platform>` (e.g. IPhonePlayer, LinuxPlayer, OSXEditor)
	public static int Native(string[] args)
	{
		EngineHost.Reset();
		EngineHost.SetPlatform(Enum.Parse<RuntimePlatform>(args[0]));
		var first = new GameObject("Native Interface").AddComponent<iOSNativeInterface>();
		var second = new GameObject("Native Interface 2").AddComponent<iOSNativeInterface>();
		EngineHost.RunFrame();
		Console.WriteLine("singleton is the first: " + (iOSNativeInterface.instance == first) + ", second destroyed: " + (second == null));

		string[] states = { "closed", "open", "playing", "paused", "stopped" };
		iOSNativeInterface.openCameraSession();
		Console.WriteLine("open -> native session " + states[_cameraSessionState()]);
		iOSNativeInterface.PlayCameraSession();
		Console.WriteLine("play -> native session " + states[_cameraSessionState()]);
		iOSNativeInterface.SetExposureValue(0.25);
		iOSNativeInterface.sendOpenGLTexturePointer(4096);
		Console.WriteLine("exposure " + _cameraExposureValue() + ", texture pointer " + _cameraTexturePointer());
		iOSNativeInterface.PauseCameraSession();
		Console.WriteLine("pause -> native session " + states[_cameraSessionState()]);
		iOSNativeInterface.stopCameraSession();
		Console.WriteLine("stop -> native session " + states[_cameraSessionState()]);

		first.setCameraStatus("true");
		Console.WriteLine("status after \"true\": " + first.getCameraStatus());
		first.setCameraStatus("no");
		Console.WriteLine("status after \"no\": " + first.getCameraStatus());
		return 0;
	}

	/// <summary>
	/// `http`: the request's URL is fixed in HttpSceneController, so the scene sets the add-on's proxy to a
	/// listener on this machine. The URL is https, so the listener sees the tunnel request (CONNECT host:port),
	/// answers 502 and closes; the request then fails and the scene's coroutine ends.
	/// </summary>
	public static int Http(string[] args)
	{
		EngineHost.Reset();
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		HTTPManager.Proxy = new HTTPProxy(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
		Task<string> received = ServeOnce(listener);

		new GameObject("Http Scene").AddComponent<HttpSceneController>();
		bool done = EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(1); return received.IsCompleted; }, 3000);
		listener.Stop();
		Console.WriteLine(done ? "local listener received: " + received.Result : "no request reached the listener");
		return done ? 0 : 1;
	}

	// Reads one request head, answers 502 and closes; returns the request line.
	public static async Task<string> ServeOnce(TcpListener listener)
	{
		using (TcpClient client = await listener.AcceptTcpClientAsync())
		using (NetworkStream stream = client.GetStream())
		{
			var reader = new StreamReader(stream);
			string requestLine = await reader.ReadLineAsync();
			while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
			byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
			await stream.WriteAsync(answer);
			return requestLine;
		}
	}

	const string Letters = "ROYGBPKW.";

	// `visualizer <board photo>`: the capture flow classifies the photo, then R reclassifies and redraws.
	public static int Visualizer(string[] args)
	{
		EngineHost.Reset();
		EngineHost.SetPaths(Path.GetTempPath(), AssetsPath());
		EngineHost.SetCameraImages(Path.GetFullPath(args[0]));
		var capture = new GameObject("Capture");
		capture.SetActive(false);
		capture.AddComponent<DeviceCameraController>();
		var controller = capture.AddComponent<CaptureController>();
		capture.SetActive(true);
		bool complete = false;
		controller.OnCaptureEvent += e => complete |= e == CaptureEvent.ProcessComplete;
		if (!EngineHost.RunUntil(() => complete, 30))
		{
			Console.WriteLine("no board found");
			return 2;
		}
		controller.shouldProcess = false;

		var go = new GameObject("Color Visualizer");
		go.SetActive(false);
		var visualizer = go.AddComponent<ColorVisualizer>();
		visualizer.uiRawImage = go.AddComponent<RawImage>();
		go.SetActive(true);
		EngineHost.PressKey(KeyCode.R);
		EngineHost.RunFrame();
		EngineHost.ReleaseKey(KeyCode.R);

		// Each block is drawn as 2x2 pixels at (4 + 3c, 4 + 3r); the letter is the drawn colour's block colour.
		for (int r = 12; r >= 0; r--)
		{
			var row = new char[13];
			for (int c = 0; c < 13; c++)
				row[c] = Letters[Array.IndexOf(ColorVisualizer.blockColorArrayRGB, visualizer.texture.GetPixel(4 + c * 3, 4 + r * 3))];
			Console.WriteLine(new string(row));
		}
		return 0;
	}

	static string AssetsPath()
	{
		string dir = Directory.GetCurrentDirectory();
		while (dir != null && !Directory.Exists(Path.Combine(dir, "001_DiscoCapture", "Assets")))
			dir = Path.GetDirectoryName(dir);
		return Path.Combine(dir ?? ".", "001_DiscoCapture", "Assets");
	}

	// `debugwindow <image>`: the debug window shows the image, scales, is dragged, ignores the click that
	// ends the drag and closes on a plain click; the debug managers wake as written.
	public static int DebugWindow(string[] args)
	{
		EngineHost.Reset();
		var image = new Texture2D(2, 2);
		image.LoadImage(File.ReadAllBytes(args[0]));
		var mat = new Mat(image.height, image.width, CvType.CV_8UC4);
		Utils.fastTexture2DToMat(image, mat);

		var go = new GameObject("Debug Window");
		go.SetActive(false);
		go.AddComponent<RectTransform>();
		var window = go.AddComponent<ProcessorDebugWindow>();
		window.uiDisplayImage = new GameObject("Display").AddComponent<RawImage>();
		window.uiDropdown = new GameObject("Op").AddComponent<Dropdown>();
		window.uiButtonAdd = new GameObject("Add").AddComponent<Button>();
		window.uiButtonSubtract = new GameObject("Subtract").AddComponent<Button>();
		go.SetActive(true);
		EngineHost.RunFrame();

		window.UpdateDisplay(mat);
		var shown = (Texture2D)window.uiDisplayImage.texture;
		Console.WriteLine("window " + window.selfTransform.sizeDelta + ", ops " + window.uiDropdown.options.Count);
		Console.WriteLine("shown " + Px(shown, 0, 0) + " " + Px(shown, shown.width - 1, shown.height - 1) + "; image " + Px(image, 0, 0) + " " + Px(image, image.width - 1, image.height - 1));
		window.uiButtonAdd.onClick.Invoke();
		window.uiButtonAdd.onClick.Invoke();
		window.uiButtonSubtract.onClick.Invoke();
		Console.WriteLine("scale after up, up, down: " + window.selfTransform.localScale.x.ToString("0.0"));

		window.OnBeginDrag(new PointerEventData());
		window.OnDrag(new PointerEventData { delta = new Vector2(30, -12) });
		window.OnPointerClick(new PointerEventData());
		window.OnEndDrag(new PointerEventData());
		EngineHost.RunFrame();
		Console.WriteLine("dragged to " + window.selfTransform.anchoredPosition + ", still open " + (window != null));
		window.OnPointerClick(new PointerEventData());
		EngineHost.RunFrame();
		Console.WriteLine("clicked, open " + (window != null));

		var managerGo = new GameObject("Processor Debug Manager");
		managerGo.SetActive(false);
		var manager = managerGo.AddComponent<ProcessorDebugManager>();
		manager.uiButtonCreate = new GameObject("Create").AddComponent<Button>();
		managerGo.SetActive(true);
		EngineHost.RunFrame();
		Console.WriteLine("processor debug manager after waking: " + (manager != null ? "alive" : "destroyed") + ", create button " + (manager.uiButtonCreate != null ? "alive" : "destroyed"));

		var a = new GameObject("Classifier Debug A").AddComponent<ClassifierDebugManager>();
		var b = new GameObject("Classifier Debug B").AddComponent<ClassifierDebugManager>();
		EngineHost.RunFrame();
		Console.WriteLine("classifier debug manager: first kept " + (ClassifierDebugManager.Instance == a && a != null) + ", second destroyed " + (b == null));
		return 0;
	}

	// `palette <atlas size> <overflow atlas size>`: the colour replacement test's textures on wake.
	public static int Palette(string[] args)
	{
		EngineHost.Reset();
		var go = new GameObject("Color Replacement Test");
		go.SetActive(false);
		var test = go.AddComponent<ColorReplacementTest>();
		test.originalImage = new GameObject("Original").AddComponent<RawImage>();
		test.colorReplacementImage = new GameObject("Replacement").AddComponent<RawImage>();
		int size = int.Parse(args[0]), overflow = int.Parse(args[1]);
		test.atlasTexture = new Texture2D(size, size, TextureFormat.Alpha8, false);
		test.atlasOverlfowTexture = new Texture2D(overflow, overflow, TextureFormat.Alpha8, false);
		go.SetActive(true);

		var original = (Texture2D)test.originalImage.texture;
		var indices = new System.Collections.Generic.List<int>();
		foreach (Color32 c in original.GetPixels32())
			indices.Add(c.a);
		Console.WriteLine("original " + original.width + "x" + original.height + " " + original.format + ", indices: " + string.Join(" ", indices));
		Console.WriteLine("replacement shows the same texture: " + (test.colorReplacementImage.texture == original));
		Console.WriteLine("atlas " + test.atlasTexture.width + " " + Px(test.atlasTexture, size - 1, size - 1) + ", overflow atlas " + test.atlasOverlfowTexture.width + " " + Px(test.atlasOverlfowTexture, overflow - 1, overflow - 1));
		return 0;
	}
}
