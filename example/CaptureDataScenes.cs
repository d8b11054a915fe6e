using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using DiscoCapture;
using DiscoData;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The capture-data scenes, against the S3 utility stand-in (stubs/S3Utility) already running:
/// s3, download, analyze, label, curves. Options: --server URL (default http://localhost:8080/),
/// --work DIR (the engine's folders DIR/persistent and DIR/Assets, default the temp folder's
/// capture-data), --device NAME (the device model, default the machine name).
/// </summary>
public static class CaptureDataScenes
{
	/// <summary>
	/// a, then b and c on the file: S3Interface wakes and fetches the capture data; the file is
	/// uploaded as a capture with its metadata, then synced as a project file and removed again.
	/// </summary>
	public static int S3(string[] args)
	{
		Setup(ref args);
		if (args.Length < 1) {
			Console.WriteLine("usage: s3 <jpeg file> [user serverID]");
			return 1;
		}
		string file = Path.GetFullPath(args[0]);
		string before = PrefsManager.instance.captureVersion;
		S3Interface s3 = BuildS3();
		EngineHost.RunFrame();
		Console.WriteLine("Capture data for " + SystemInfo.deviceModel + ": " + (PrefsManager.instance.captureVersion == before
			? "none on the server" : "extracted, captureVersion " + PrefsManager.instance.captureVersion));
		foreach (string f in Directory.GetFiles(Application.persistentDataPath))
			Console.WriteLine("  " + f);
		ColorClassifierData.Initialize();
		Console.WriteLine("Colour data read: CCT " + ColorClassifierData.MinCCTFromData + " to " + ColorClassifierData.MaxCCTFromData
			+ ", " + ColorClassifierData.NotchedCCTs.Length + " notches");
		BloxelServerInterface badge = BloxelServerInterface.instance;
		Console.WriteLine("Environment badge: \"" + badge.envText.text + "\"" + (badge.env.transform.localScale.x > 0 ? " shown" : " hidden"));

		int now = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
		CapturedFrameMetaData metaData = new CapturedFrameMetaData { deviceName = SystemInfo.deviceModel };
		Run(s3, s3.UploadCaptureScreen(now, File.ReadAllBytes(file), metaData));
		string jsonURL = S3Interface.bucketRoot + "bloxels-capture-results/Android/" + SystemInfo.deviceModel.Replace(' ', '+') + "/" + now + ".json";
		Scene.Wait(() => Listing(s3).Contains(jsonURL));
		Console.WriteLine("Captures on the server:");
		foreach (string url in Listing(s3))
			Console.WriteLine("  " + url);

		string user = args.Length > 1 ? args[1] : "local-user";
		CurrentUser.instance = new CurrentUser { active = true, account = new UserAccount { role = 5, serverID = user, userName = user } };
		ProjectSyncInfo syncInfo = new ProjectSyncInfo { disk = file, s3 = user + "/" + Path.GetFileName(file) };
		bool stored = false;
		Run(s3, s3.Upload(syncInfo, (success, info) => stored = success));
		Console.WriteLine("Project sync of " + syncInfo.s3 + ": " + (stored ? "stored" : "refused"));
		Run(s3, s3.DeleteFileFromBucket(syncInfo));
		Console.WriteLine("Removed " + syncInfo.s3);
		return 0;
	}

	/// <summary>
	/// d: the analyser lists the completed, labelled captures; the download popup saves them as
	/// N.jpg and N.json under Assets/S3Data.
	/// </summary>
	public static int Download(string[] args)
	{
		Setup(ref args);
		DataAnalyzer analyzer = BuildAnalyzer();
		Console.WriteLine(analyzer.URLs.Length + " labelled captures listed");
		analyzer.uiButtonDownloadAll.onClick.Invoke();
		EngineHost.RunFrame();
		analyzer.downloadInterstitial.uiButtonDownloadAll.onClick.Invoke();
		Scene.Wait(() => !analyzer.downloadInterstitial.gameObject.activeSelf);
		Console.WriteLine(analyzer.statusText.text);
		string[] saved = Directory.GetFiles(Application.dataPath + CaptureImageLoader.SavePath);
		Array.Sort(saved);
		foreach (string f in saved)
			Console.WriteLine("  " + f);
		return 0;
	}

	/// <summary>
	/// e: every downloaded capture is warped by its labelled corners, classified and compared with
	/// its labels; with --record the pixel data is plotted and exported.
	/// </summary>
	public static int Analyze(string[] args)
	{
		Setup(ref args);
		bool record = Array.IndexOf(args, "--record") >= 0;
		DataAnalyzer analyzer = BuildAnalyzer();
		(record ? analyzer.uiButtonAnalyzeAndRecord : analyzer.uiButtonAnalyzeAll).onClick.Invoke();
		Scene.Wait(() => analyzer.statusText.text.StartsWith("Analysis complete"), 120);
		Console.WriteLine(analyzer.statusText.text);
		int images = Field<int>(analyzer, "totalImages");
		Console.WriteLine("Images compared: " + images + ", mean error " + (images > 0 ? Field<double>(analyzer, "totalPercentages") / images : 0).ToString("0.00")
			+ "%, blanks as blocks " + Field<int>(analyzer, "totalBlankAsBlocks") + ", blocks as blanks " + Field<int>(analyzer, "totalBlocksAsBlank"));
		if (record) {
			Console.WriteLine("Recorded " + DataAnalyzer.ColorCurveData.Count + " cells into " + Application.dataPath + "/AllTheCaptureJSON.json");
			for (int i = 0; i < PixelDataVisualizer.ChannelCount; i++) {
				int plotted = 0;
				foreach (Color32 c in ((Texture2D)analyzer.visualizer.channelDisplays[i].texture).GetPixels32())
					if (c.a > 0) plotted++;
				Console.WriteLine("  channel " + (i + 1) + " plot: " + plotted + " points");
			}
		}
		return 0;
	}

	/// <summary>
	/// f: the corner-labelling tool on the unfinished captures, driven by commands on stdin.
	/// </summary>
	public static int Label(string[] args)
	{
		Setup(ref args);
		ChoosyCornerController labeller = BuildLabeller();
		Settle(labeller);
		PrintLabeller(labeller);
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] cmd = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (cmd.Length == 0) continue;
			switch (cmd[0]) {
				case "quit": return 0;
				case "next": labeller.IncrementS3UrlIndex(); break;
				case "prev": labeller.DecrementUrlIndex(); break;
				case "reset": labeller.uiButtonResetCorners.onClick.Invoke(); break;
				case "save": labeller.uiButtonSaveMetaData.onClick.Invoke(); break;
				case "delete": labeller.uiButtonDelete.onClick.Invoke(); break;
				case "toggle": labeller.uiButtonToggleBlockDisplay.onClick.Invoke(); break;
				case "contrast+": labeller.IncreaseContrast(); break;
				case "contrast-": labeller.DecreaseContrast(); break;
				case "drag": Drag(labeller, int.Parse(cmd[1]), float.Parse(cmd[2]), float.Parse(cmd[3])); break;
				case "nudge": Nudge(labeller, int.Parse(cmd[1]), cmd[2]); break;
				default: Console.WriteLine("commands: next, prev, reset, drag i dx dy, nudge i up|down|left|right, contrast+, contrast-, toggle, save, delete, quit"); continue;
			}
			Settle(labeller);
			PrintLabeller(labeller);
		}
		return 0;
	}

	/// <summary>
	/// g: the colour curves of the LatestColorData.json in persistentDataPath, else the bundled one.
	/// </summary>
	public static int Curves(string[] args)
	{
		Setup(ref args);
		GameObject pointObject = new GameObject("GraphPoint");
		GraphPoint point = pointObject.AddComponent<GraphPoint>();
		point.selfTransform = pointObject.transform;
		point.spriteRenderer = pointObject.AddComponent<SpriteRenderer>();
		GameObject go = new GameObject("Curves");
		go.SetActive(false);
		RegressionVisualizer visualizer = go.AddComponent<RegressionVisualizer>();
		visualizer.pointPrefab = point;
		visualizer.medianPointPrefab = point;
		Array.Copy(ColorVisualizer.blockColorArrayRGB, visualizer.colorLookup, 8);
		go.SetActive(true);
		EngineHost.RunFrame();
		for (int i = 0; i < 8; i++) {
			StringBuilder sb = new StringBuilder(((BlockColor)i).ToString().PadRight(7));
			foreach (Keyframe key in visualizer.colorCurves[i].keys)
				sb.AppendFormat(" ({0:0.0},{1:0.0})", key.time, key.value);
			Console.WriteLine(sb);
		}
		return 0;
	}

	static void Setup(ref string[] args)
	{
		string server = "http://localhost:8080/";
		string work = Path.Combine(Path.GetTempPath(), "capture-data");
		List<string> rest = new List<string>();
		EngineHost.Reset();
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--server") server = args[++i];
			else if (args[i] == "--work") work = args[++i];
			else if (args[i] == "--device") EngineHost.SetDeviceModel(args[++i]);
			else rest.Add(args[i]);
		}
		args = rest.ToArray();
		EngineHost.SetPaths(Path.Combine(work, "persistent"), Path.Combine(work, "Assets"));
		Directory.CreateDirectory(Application.persistentDataPath);
		Directory.CreateDirectory(Application.dataPath + CaptureImageLoader.SavePath);
		// As in a built game, the bundled colour data sits in StreamingAssets beside the fetched copy.
		string bundled = Path.Combine(Application.streamingAssetsPath, "ColorData");
		Directory.CreateDirectory(bundled);
		File.Copy(Path.Combine(Scene.AssetsPath, "StreamingAssets", "ColorData", "LatestColorData.json"), Path.Combine(bundled, "LatestColorData.json"), true);
		S3Interface.S3UtilityEndpoint = server;
		S3Interface.bucketRoot = server;
	}

	/// <summary>
	/// The S3 interface and the environment badge it sets.
	/// </summary>
	public static S3Interface BuildS3()
	{
		GameObject badge = new GameObject("BloxelServerInterface");
		badge.SetActive(false);
		BloxelServerInterface server = badge.AddComponent<BloxelServerInterface>();
		server.env = new GameObject("Env");
		server.env.transform.localScale = Vector3.zero;
		server.envText = server.env.AddComponent<TextMeshProUGUI>();
		badge.SetActive(true);
		GameObject go = new GameObject("S3Interface");
		go.SetActive(false);
		S3Interface s3 = go.AddComponent<S3Interface>();
		go.SetActive(true);
		return s3;
	}

	/// <summary>
	/// The analyser scene: buttons, status text, download popup, image loader, pixel plots; run
	/// until its start (five seconds) has listed the captures.
	/// </summary>
	public static DataAnalyzer BuildAnalyzer()
	{
		BuildS3();
		new GameObject("CaptureController").AddComponent<CaptureController>();
		GameObject go = new GameObject("DataAnalyzer");
		go.SetActive(false);
		DataAnalyzer analyzer = go.AddComponent<DataAnalyzer>();
		analyzer.uiButtonDownloadAll = Scene.Add<Button>("DownloadAll");
		analyzer.uiButtonAnalyzeAll = Scene.Add<Button>("AnalyzeAll");
		analyzer.uiButtonAnalyzeAndRecord = Scene.Add<Button>("AnalyzeAndRecord");
		analyzer.statusText = Scene.Add<Text>("Status");
		analyzer.imageLoader = go.AddComponent<CaptureImageLoader>();
		GameObject popup = new GameObject("DownloadInterstitial");
		popup.SetActive(false);
		analyzer.downloadInterstitial = popup.AddComponent<S3DownloadInterstitial>();
		analyzer.downloadInterstitial.uiButtonDownloadAll = Scene.Add<Button>("Download");
		analyzer.downloadInterstitial.uiButtonCancel = Scene.Add<Button>("Cancel");
		analyzer.visualizer = new GameObject("PixelDataVisualizer").AddComponent<PixelDataVisualizer>();
		for (int i = 0; i < PixelDataVisualizer.ChannelCount; i++) {
			analyzer.visualizer.channelDisplays[i] = Scene.Add<RawImage>("Channel" + i);
			analyzer.visualizer.channelButtons[i] = Scene.Add<Button>("ChannelButton" + i);
		}
		go.SetActive(true);
		Scene.Wait(() => analyzer.URLs != null);
		return analyzer;
	}

	/// <summary>
	/// The labelling scene: image, warp, four draggable corners, four zoom panels, the block
	/// display with its cell prefab, buttons and overlays.
	/// </summary>
	public static ChoosyCornerController BuildLabeller()
	{
		BuildS3();
		GameObject go = new GameObject("ChoosyCornerController");
		go.SetActive(false);
		ChoosyCornerController labeller = go.AddComponent<ChoosyCornerController>();
		labeller.cornerCamera = new GameObject("CornerCamera").AddComponent<Camera>();
		labeller.canvas = new GameObject("Canvas").AddComponent<Canvas>();
		labeller.displayImage = Scene.Add<RawImage>("Display");
		labeller.perspectiveCorrectedDisplayImage = Scene.Add<RawImage>("Warp");
		labeller.corners = new RectTransform[4];
		labeller.cornerZoomDisplays = new RawImage[4];
		for (int i = 0; i < 4; i++) {
			labeller.corners[i] = Scene.Add<RawImage>("Corner" + i).rectTransform;
			labeller.corners[i].SetParent(labeller.displayImage.transform, false);
			labeller.corners[i].gameObject.AddComponent<BoardCorner>();
			labeller.cornerZoomDisplays[i] = Scene.Add<RawImage>("Zoom" + i);
			labeller.cornerZoomDisplays[i].rectTransform.sizeDelta = new Vector2(256, 256);
			labeller.cornerZoomDisplays[i].gameObject.AddComponent<CornerZoomDisplay>().cornerIndex = i;
		}
		labeller.blockColorDisplay = Scene.Add<Image>("BlockDisplay").rectTransform;
		labeller.blockColorDisplay.gameObject.AddComponent<CanvasGroup>();
		labeller.gameBoardBlockPrefab = Scene.Add<Image>("Block").rectTransform;
		labeller.uiButtonResetCorners = Scene.Add<Button>("Reset");
		labeller.uiButtonSaveMetaData = Scene.Add<Button>("Save");
		labeller.uiButtonDelete = Scene.Add<Button>("Delete");
		labeller.uiButtonToggleBlockDisplay = Scene.Add<Button>("Toggle");
		labeller.loadingOverlay = new GameObject("Loading");
		labeller.savingOverlay = new GameObject("Saving");
		labeller.savingOverlay.SetActive(false);
		go.SetActive(true);
		return labeller;
	}

	/// <summary>
	/// Drags corner i by dx, dy image pixels (y down), as the pointer would.
	/// </summary>
	public static void Drag(ChoosyCornerController labeller, int i, float dx, float dy)
	{
		RectTransform corner = labeller.corners[i];
		BoardCorner handle = corner.GetComponent<BoardCorner>();
		Vector3 scale = labeller.displayImage.transform.lossyScale;
		Vector2 from = new Vector2(corner.position.x, corner.position.y);
		Vector2 delta = new Vector2(dx * scale.x, -dy * scale.y);
		handle.OnBeginDrag(new PointerEventData { position = from, delta = Vector2.zero });
		handle.OnDrag(new PointerEventData { position = from + delta, delta = delta });
		handle.OnEndDrag(new PointerEventData { position = from + delta, delta = Vector2.zero });
	}

	/// <summary>
	/// Clicks the side of corner i's zoom panel that moves it one unit up, down, left or right.
	/// </summary>
	public static void Nudge(ChoosyCornerController labeller, int i, string direction)
	{
		RawImage panel = labeller.cornerZoomDisplays[i];
		Vector2 size = panel.rectTransform.sizeDelta;
		Vector2 at = direction == "up" ? new Vector2(0.5f, 0.9f) : direction == "down" ? new Vector2(0.5f, 0.1f)
			: direction == "left" ? new Vector2(0.1f, 0.5f) : new Vector2(0.9f, 0.5f);
		Vector3 p = panel.transform.position;
		panel.GetComponent<CornerZoomDisplay>().OnPointerClick(new PointerEventData { position = new Vector2(p.x + at.x * size.x, p.y + at.y * size.y) });
	}

	/// <summary>
	/// Runs frames until the labeller has been idle (no loading or saving overlay) for a while.
	/// </summary>
	public static void Settle(ChoosyCornerController labeller)
	{
		int quiet = 0;
		Scene.Wait(() => {
			quiet = labeller.loadingOverlay.activeSelf || labeller.savingOverlay.activeSelf ? 0 : quiet + 1;
			return quiet > 100;
		});
	}

	static void PrintLabeller(ChoosyCornerController labeller)
	{
		string[] urls = Field<string[]>(labeller, "_URLs");
		int index = Field<int>(labeller, "_currentPathIndex");
		Console.WriteLine("Capture " + (urls != null && index >= 0 && index < urls.Length ? (index + 1) + " of " + urls.Length + ": " + urls[index] : "none"));
		StringBuilder sb = new StringBuilder("Corners:");
		foreach (RectTransform corner in labeller.corners)
			sb.AppendFormat(" ({0:0.#},{1:0.#})", corner.anchoredPosition.x, -corner.anchoredPosition.y);
		sb.Append(labeller.blockColorDisplay.GetComponent<CanvasGroup>().alpha > 0 ? "  block display shown" : "  block display hidden");
		Console.WriteLine(sb);
		Texture2D warp = (Texture2D)labeller.perspectiveCorrectedDisplayImage.texture;
		DiscoGameBoard board = new DiscoGameBoard();
		float unit = warp.height / 2f / board.centerToCorner();
		for (int row = 0; row < 13; row++) {
			sb.Clear();
			for (int col = 0; col < 13; col++) {
				// Cell centres in the warped board, top row first; texture rows run bottom-up.
				float x = warp.width / 2f + (-board.centerToGridCorner() + board.cubeUnits / 2 + col * (board.cubeUnits + board.cubeGutter)) * unit;
				float y = warp.height / 2f + (-board.centerToGridCorner() + board.cubeUnits / 2 + row * (board.cubeUnits + board.cubeGutter)) * unit;
				Color32 c = warp.GetPixel((int)x, warp.height - 1 - (int)y);
				sb.AppendFormat(" {0:x2}{1:x2}{2:x2}", c.r, c.g, c.b);
			}
			Console.WriteLine(sb);
		}
	}

	static T Field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	static List<string> Listing(S3Interface s3)
	{
		List<string> urls = null;
		Run(s3, s3.GetAllCaptureImages(response => urls = response));
		return urls ?? new List<string>();
	}

	/// <summary>
	/// Runs the routine on the behaviour and frames until it has finished.
	/// </summary>
	public static void Run(MonoBehaviour host, IEnumerator routine)
	{
		bool done = false;
		host.StartCoroutine(Then(routine, () => done = true));
		Scene.Wait(() => done);
	}

	static IEnumerator Then(IEnumerator routine, Action after)
	{
		yield return routine;
		after();
	}
}
