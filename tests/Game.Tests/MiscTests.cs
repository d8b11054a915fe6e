/*
 * Checks a range of separate components, each wired on a GameObject kept inactive until its fields
 * are set, so Awake sees them. The groups are: the level background pool and texture, the
 * invincibility burst, SecurePlayerPrefs, native camera calls, the HTTP scene over a loopback
 * proxy, debug views over capture output and OpenCV mats, and colour, median and worker-thread
 * helpers. EngineHost supplies frames, key presses, the platform, camera images and the error list
 * that several tests require to stay empty.
 */
using System;
using System.IO;
using System.Linq;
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
using Xunit;

/// <summary>
/// Shares the engine collection so no other engine test runs alongside.
/// </summary>
[Collection("Engine")]
public class MiscTests : EngineTest
{
	// ---- level background ----

	static LevelBackgroundPool BackgroundPool(int size, int expansion)
	{
		var prefab = new GameObject("Level Background");
		// The prefab stays inactive; activating the pool object runs its Awake, which the first
		// test expects to create poolSize instances.
		prefab.SetActive(false);
		prefab.AddComponent<LevelBackground>().renderer = prefab.AddComponent<MeshRenderer>();
		var go = new GameObject("Pool");
		go.SetActive(false);
		var pool = go.AddComponent<LevelBackgroundPool>();
		pool.poolSize = size;
		pool.poolExpansionSize = expansion;
		pool.prefab = prefab;
		go.SetActive(true);
		return pool;
	}

	static BloxelBoard OneBlock(BlockColor color)
	{
		var board = new BloxelBoard(false);
		// A board with only block [0,0] set draws a single pixel at the tile's origin.
		board.blockColors[0, 0] = color;
		return board;
	}

	[Fact]
	public void PoolGrowsWhenEmptyAndTakesBackedBackgrounds()
	{
		var pool = BackgroundPool(2, 2);
		Assert.Equal(2, pool.pool.Count);
		// Trace: two spawns empty the 2-instance pool; the third grows it by the expansion size of
		// 2 and takes one, which leaves one.
		LevelBackground a = pool.Spawn(), c = pool.Spawn(), b = pool.Spawn();
		Assert.Single(pool.pool);
		Assert.True(b.spawned && b.gameObject.activeSelf);
		// 169 is 13 tiles of 13 pixels.
		Assert.Equal(169, b.backgroundTexture.width);
		Assert.Same(b.backgroundTexture, b.renderer.material.mainTexture);

		b.Despawn();
		Assert.Equal(2, pool.pool.Count);
		Assert.False(b.spawned || b.gameObject.activeSelf);
		// Despawning puts the background back in the pool, inactive and parented under the pool.
		Assert.Same(pool.transform, b.transform.parent);

		// Past twice the first size, the instance IDs still find room.
		for (int i = 0; i < 4; i++) pool.Spawn();
		// From 2 pooled, four spawns take 2, grow by 2 and take 2 more, so 2 + 2 + 2 = 6 instances
		// have been created in all.
		Assert.Equal(6, pool.levelInstances.Count(id => id != 0));
	}

	[Fact]
	public void LevelTilesAreDrawnAt13PixelStepsAndErased()
	{
		LevelBackground background = BackgroundPool(1, 1).Spawn();
		var old = new BloxelLevel(new BloxelBoard(false), false);
		old.backgroundTiles[new GridLocation(0, 0)] = OneBlock(BlockColor.Green);
		background.InitForLevel(old);
		var level = new BloxelLevel(new BloxelBoard(false), false);
		level.backgroundTiles[new GridLocation(2, 1)] = OneBlock(BlockColor.Red);
		// Initialising for a new level must clear the old level's tiles, which pixel (0,0) checks
		// below.
		background.InitForLevel(level);

		Texture2D t = background.backgroundTexture;
		// Tile (2,1) starts at pixel (2×13, 1×13) = (26, 13).
		Assert.Equal(ColorVisualizer.blockColorArrayRGB[0], t.GetPixel(26, 13));
		// (27, 13) is block (1,0) of that tile, which is blank.
		Assert.Equal(Color.clear, t.GetPixel(27, 13));
		Assert.Equal(Color.clear, t.GetPixel(0, 0));

		background.SetPixelsAtLocation(OneBlock(BlockColor.Blue), new GridLocation(12, 12));
		// Tile (12,12) starts at 12 × 13 = 156.
		Assert.Equal(ColorVisualizer.blockColorArrayRGB[4], t.GetPixel(156, 156));
		background.ErasePixelsAtLocation(new GridLocation(2, 1));
		Assert.Equal(Color.clear, t.GetPixel(26, 13));
		// Erasing one tile leaves the others drawn.
		Assert.Equal(ColorVisualizer.blockColorArrayRGB[4], t.GetPixel(156, 156));
	}

	// ---- invincibility burst ----

	InvincibilityParticleBurstController Burst(SoundManager sound)
	{
		// The object is left inactive; the tests activate it only through BeginInvincibility.
		sound.endInvincibilitySFX = new AudioClip();
		var go = new GameObject("Burst");
		go.SetActive(false);
		var burst = go.AddComponent<InvincibilityParticleBurstController>();
		burst.particleSystem = go.AddComponent<ParticleSystem>();
		burst.burstCount = 12;
		burst.burstLifetime = 0.5f;
		return burst;
	}

	[Fact]
	public void BurstPlaysAndHidesAfterItsLifetime()
	{
		var sound = Add<SoundManager>("Sound");
		var burst = Burst(sound);
		burst.BeginInvincibility();
		EngineHost.RunFrames(60);
		Assert.True(burst.gameObject.activeSelf);
		// While invincibility lasts, the object stays active but the component is disabled.
		Assert.False(burst.enabled);

		burst.EndInvincibility();
		Assert.Equal(12, burst.particleSystem.particleCount);
		// SoundManager.played records every clip played, so exactly one clip was played: the end
		// clip.
		Assert.Equal(new[] { sound.endInvincibilitySFX }, sound.played);
		EngineHost.RunFrames(29);
		Assert.True(burst.gameObject.activeSelf);
		EngineHost.RunFrames(2);
		// The hide comes between the 30th and 31st frame after the end, once the 0.5 s burst
		// lifetime has run.
		Assert.False(burst.gameObject.activeSelf);
	}

	[Fact]
	public void ImmediateEndHidesAtOnceWithoutSound()
	{
		var sound = Add<SoundManager>("Sound");
		var burst = Burst(sound);
		burst.BeginInvincibility();
		burst.EndInvincibility(true);
		Assert.False(burst.gameObject.activeSelf);
		// An immediate end still emits the burst but skips the sound and the wait.
		Assert.Equal(12, burst.particleSystem.particleCount);
		Assert.Empty(sound.played);
	}

	// ---- secure player prefs ----

	[Fact]
	public void SecurePrefsKeepAnEncryptedValueUnderTheKeysHash()
	{
		SecurePlayerPrefs.SetString("coins", "1200", "pw");
		// The expected storage key is the key's MD5 hash as uppercase hex.
		string hash = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("coins")));
		Assert.True(PlayerPrefs.HasKey(hash));
		Assert.False(PlayerPrefs.HasKey("coins"));
		Assert.NotEqual("1200", PlayerPrefs.GetString(hash));
		Assert.True(SecurePlayerPrefs.HasKey("coins"));
		Assert.Equal("1200", SecurePlayerPrefs.GetString("coins", "pw"));
		// The three-argument overload takes a default, which is used only when the key is missing,
		// as the last line shows.
		Assert.Equal("1200", SecurePlayerPrefs.GetString("coins", "0", "pw"));

		// The trailing false stores under the key itself, not its hash.
		SecurePlayerPrefs.SetString("plain", "x", "pw", false);
		Assert.True(PlayerPrefs.HasKey("plain"));
		Assert.Equal("x", SecurePlayerPrefs.GetString("plain", "pw", false));

		SecurePlayerPrefs.DeleteKey("coins", "pw");
		Assert.False(SecurePlayerPrefs.HasKey("coins"));
		Assert.Equal("0", SecurePlayerPrefs.GetString("coins", "0", "pw"));
	}

	[Fact]
	public void WrongPasswordOrBadDataReadsEmpty()
	{
		SecurePlayerPrefs.SetString("name", "ada", "right");
		Assert.Equal("", SecurePlayerPrefs.GetString("name", "wrong"));
		PlayerPrefs.SetString("raw", "not base64!");
		// A value that is not Base64 reads back empty instead of throwing.
		Assert.Equal("", SecurePlayerPrefs.GetString("raw", "right", false));
		PlayerPrefs.SetString("raw", "AAEC");
		// A well-formed Base64 value that was not written by SetString also reads back empty.
		Assert.Equal("", SecurePlayerPrefs.GetString("raw", "right", false));
	}

	// ---- native camera interface ----

	[DllImport("__Internal")] static extern int _cameraSessionState();
	[DllImport("__Internal")] static extern double _cameraExposureValue();
	[DllImport("__Internal")] static extern void _resetCameraSession();

	[Theory]
	[InlineData(RuntimePlatform.IPhonePlayer, 2, 0.5)]
	[InlineData(RuntimePlatform.OSXEditor, 0, 0)]
	public void CameraCallsReachTheNativeSideExceptInTheEditor(RuntimePlatform platform, int session, double exposure)
	{
		// The reset comes first so native state from an earlier case can't leak into this one.
		_resetCameraSession();
		EngineHost.SetPlatform(platform);
		iOSNativeInterface.openCameraSession();
		iOSNativeInterface.PlayCameraSession();
		iOSNativeInterface.SetExposureValue(0.5);
		Assert.Equal(session, _cameraSessionState());
		// In the editor the calls don't reach the native side, so both values stay at their reset
		// zero.
		Assert.Equal(exposure, _cameraExposureValue());
	}

	[Fact]
	public void NativeInterfaceKeepsTheFirstInstance()
	{
		var first = Add<iOSNativeInterface>("Native");
		var second = Add<iOSNativeInterface>("Native 2");
		EngineHost.RunFrame();
		Assert.Same(first, iOSNativeInterface.instance);
		// Unity's overloaded == reports a destroyed object as null, so the second instance was
		// destroyed in the frame.
		Assert.True(second == null);
	}

	// ---- HTTP scene ----

	[Fact]
	public void HttpSceneSendsTheAccountRequestAndWaitsForIt()
	{
		// Port 0 lets the OS pick a free port, which the proxy URI then reads back.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// With a proxy set, the HTTPS request begins with a CONNECT line, which the fake proxy
		// reads and answers with 502.
		HTTPManager.Proxy = new HTTPProxy(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
		Task<string> received = Task.Run(async () =>
		{
			using (TcpClient client = await listener.AcceptTcpClientAsync())
			{
				var stream = client.GetStream();
				string line = await new StreamReader(stream).ReadLineAsync();
				await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\n\r\n"));
				return line;
			}
		});
		Add<HttpSceneController>("Http");
		// Frames must keep running so the scene's request goes out and the accept completes.
		Assert.True(Wait(() => received.IsCompleted));
		listener.Stop();
		Assert.Equal("CONNECT api.game-service.example:443 HTTP/1.1", received.Result);
		// The 502 reply must not put anything into the engine's error list.
		Assert.Empty(EngineHost.Errors);
	}

	// ---- debug views ----

	[Fact]
	public void ColorVisualizerRedrawsReclassifiedBlocksOnR()
	{
		// The camera returns the board photo that BoardPhoto writes from its own pattern, so
		// classifier output can be compared with that pattern.
		EngineHost.SetCameraImages(BoardPhoto.Write(Path.Combine(folder, "board.png"), BoardPhoto.Pattern()));
		var capture = new GameObject("Capture");
		capture.SetActive(false);
		capture.AddComponent<DeviceCameraController>();
		var controller = capture.AddComponent<CaptureController>();
		capture.SetActive(true);
		bool complete = false;
		// Only ProcessComplete sets the flag; other capture events leave it as it is.
		controller.OnCaptureEvent += e => complete |= e == CaptureEvent.ProcessComplete;
		// On failure, the message lists the engine errors.
		Assert.True(EngineHost.RunUntil(() => complete, 40), string.Join("\n", EngineHost.Errors));
		controller.shouldProcess = false;

		var go = new GameObject("Visualizer");
		go.SetActive(false);
		var visualizer = go.AddComponent<ColorVisualizer>();
		visualizer.uiRawImage = go.AddComponent<RawImage>();
		go.SetActive(true);
		Assert.Equal(46, visualizer.texture.width);
		// The hand edit is undone by R, since every block below, including [5,7], must match the
		// photo's pattern again.
		ColorClassifier.BlockColors[5, 7] = BlockColor.Blank;
		EngineHost.PressKey(KeyCode.R);
		EngineHost.RunFrame();
		BlockColor[,] pattern = BoardPhoto.Pattern();
		for (int c = 0; c < 13; c++)
			for (int r = 0; r < 13; r++)
				Assert.Equal(ColorVisualizer.blockColorArrayRGB[(int)pattern[c, r]], visualizer.texture.GetPixel(5 + c * 3, 5 + r * 3));

		ColorClassifier.BlockColors[12, 0] = BlockColor.Pink;
		visualizer.UpdateBlockInTexture2D(12, 0);
		Assert.Equal(ColorVisualizer.blockColorArrayRGB[6], visualizer.texture.GetPixel(40, 4));
		// Block (12,0) covers at least pixels 40 to 41 across and 4 to 5 up; 5 + 12 × 3 gives the
		// 41.
		Assert.Equal(ColorVisualizer.blockColorArrayRGB[6], visualizer.texture.GetPixel(41, 5));
	}

	ProcessorDebugWindow DebugWindow()
	{
		var go = new GameObject("Window");
		go.SetActive(false);
		// The RectTransform is added before the window so that it exists when the window wakes and
		// reads selfTransform.
		go.AddComponent<RectTransform>();
		var window = go.AddComponent<ProcessorDebugWindow>();
		window.uiDisplayImage = Add<RawImage>("Display");
		window.uiDropdown = Add<Dropdown>("Ops");
		window.uiButtonAdd = Add<Button>("Add");
		window.uiButtonSubtract = Add<Button>("Subtract");
		go.SetActive(true);
		EngineHost.RunFrame();
		return window;
	}

	[Fact]
	public void DebugWindowShowsTheMatAndScales()
	{
		ProcessorDebugWindow window = DebugWindow();
		// One dropdown option for each ProcessOp name.
		Assert.Equal(Enum.GetNames(typeof(ProcessOp)).Length, window.uiDropdown.options.Count);
		var mat = new Mat(2, 3, CvType.CV_8UC1);
		Utils.copyToMat(new byte[] { 10, 20, 30, 40, 50, 60 }, mat);
		window.UpdateDisplay(mat);
		var shown = (Texture2D)window.uiDisplayImage.texture;
		// The window is sized to the mat's columns by rows, 3 by 2.
		Assert.Equal(new Vector2(3, 2), window.selfTransform.sizeDelta);
		// Mat row 0 shows as texture row 1, so the image is flipped vertically; grey values become
		// equal R, G and B.
		Assert.Equal(new Color32(10, 10, 10, 255), (Color32)shown.GetPixel(0, 1));
		Assert.Equal(new Color32(60, 60, 60, 255), (Color32)shown.GetPixel(2, 0));

		window.uiButtonAdd.onClick.Invoke();
		window.uiButtonAdd.onClick.Invoke();
		window.uiButtonSubtract.onClick.Invoke();
		// Two adds and one subtract leave a net one step, giving 1.1.
		Assert.Equal(1.1f, window.selfTransform.localScale.y, 4);
	}

	[Fact]
	public void DebugWindowIgnoresTheClickEndingADragAndClosesOnAClick()
	{
		ProcessorDebugWindow window = DebugWindow();
		window.OnBeginDrag(new PointerEventData());
		window.OnDrag(new PointerEventData { delta = new Vector2(30, -12) });
		window.OnPointerClick(new PointerEventData());
		window.OnEndDrag(new PointerEventData());
		EngineHost.RunFrame();
		// The drag moves the window by its delta, and the click that arrives during the drag does
		// not close it.
		Assert.Equal(new Vector2(30, -12), window.selfTransform.anchoredPosition);
		Assert.True(window != null);
		window.OnPointerClick(new PointerEventData());
		EngineHost.RunFrame();
		// A click outside a drag destroys the window by the next frame.
		Assert.True(window == null);
	}

	[Fact]
	public void DebugManagersWakeAsWritten()
	{
		var go = new GameObject("Processor Debug");
		go.SetActive(false);
		var manager = go.AddComponent<ProcessorDebugManager>();
		var create = Add<Button>("Create");
		manager.uiButtonCreate = create;
		go.SetActive(true);
		var first = Add<ClassifierDebugManager>("Classifier Debug");
		var second = Add<ClassifierDebugManager>("Classifier Debug 2");
		EngineHost.RunFrame();
		// After one frame both the processor debug manager and its create button are destroyed.
		Assert.True(manager == null && create == null);
		Assert.Same(first, ClassifierDebugManager.Instance);
		// Of two classifier debug managers, the first stays as Instance and the second is
		// destroyed.
		Assert.True(second == null);
		Assert.Empty(EngineHost.Errors);
	}

	// ---- colour tools ----

	[Fact]
	public void ColorCorrectionRemovesAKnownCast()
	{
		// A white card and a green patch under a warm light (R 1.0, G 0.8, B 0.6).
		var input = new Mat(20, 20, CvType.CV_8UC3);
		// Scalars fill channels in order, so channel 0 is the red 250 of the comment above.
		input.submat(0, 20, 0, 10).setTo(new Scalar(250, 200, 150));
		input.submat(0, 20, 10, 20).setTo(new Scalar(60, 160, 30));
		Mat corrected = ColorCorrection.GetColorCorrectedMat(input, 50, 10);
		var white = new byte[3];
		var green = new byte[3];
		corrected.get(5, 2, white);
		corrected.get(5, 15, green);
		// Corrected white is neutral, with each channel within 1 of channel 0.
		Assert.InRange(white[1] - white[0], -1, 1);
		Assert.InRange(white[2] - white[0], -1, 1);
		// The green patch's channel 0 must be scaled by the same gain that took white's 250 to
		// white[0]: 60 × 250 / 60 lands within 5 of it.
		Assert.InRange(green[0] * 250 / 60 - white[0], -5, 5);
		Assert.True(green[1] > green[0] && green[1] > green[2]);
	}

	[Fact]
	public void BrightnessIsTheMeanValueInsideTheRingMask()
	{
		// The preview statics are the capture controller's; put them back afterwards.
		(int height, Size size, Mat hsvMat) = (CaptureController.PreviewHeight, CaptureController.PreviewSize, ProcessorEnvironment.HsvMat);
		CaptureController.PreviewHeight = 101;
		CaptureController.PreviewSize = new Size(120, 101);
		var detector = new BrightnessDetector();
		var hsv = new Mat(100, 100, CvType.CV_8UC3);
		hsv.setTo(new Scalar(0, 0, 250));
		hsv.submat(5, 95, 5, 95).setTo(new Scalar(90, 40, 120));
		hsv.submat(45, 55, 45, 55).setTo(new Scalar(0, 0, 10));
		ProcessorEnvironment.HsvMat = hsv;
		// Only the inner value 120 counts; the bright 5-pixel border and the dark 10-by-10 centre
		// both fall outside the ring mask.
		Assert.Equal(120, detector.Process(), 6);
		ProcessorEnvironment.HsvMat = new Mat(99, 100, CvType.CV_8UC3);
		Assert.Equal(0, detector.Process());
		(CaptureController.PreviewHeight, CaptureController.PreviewSize, ProcessorEnvironment.HsvMat) = (height, size, hsvMat);
	}

	[Fact]
	public void MedianHueWrapsRoundRedAndSkipsDarkPixels()
	{
		// Hues 174..2 straddle red (0/180): the median is 177, not the 90 of a plain median; the dark 90 is left out.
		byte[] vals = { 100, 100, 100, 100, 5 };
		// The last pixel's value 5 is under the minimum 10, so hue 90 is skipped.
		Assert.InRange(ColorUtils.GetMedianHueAngle(new byte[] { 174, 176, 178, 2, 90 }, vals, 10, 250), 176.5f, 177.5f);
		// Both pixels fall outside 10..250, one below and one above, so the result is
		// ColorUtils.Error.
		Assert.Equal(ColorUtils.Error, ColorUtils.GetMedianHueAngle(new byte[] { 50, 60 }, new byte[] { 5, 255 }, 10, 250));
		// More pixels than the 324 the sort buffers start with.
		byte[] many = Enumerable.Repeat((byte)60, 400).ToArray();
		Assert.InRange(ColorUtils.GetMedianHueAngle(many, many, 10, 250), 59.5f, 60.5f);
	}

	[Fact]
	public void MedianAndResolutionHelpers()
	{
		// Sorted 1, 3, 6, 9 gives the middle pair 3 and 6, and the integer mean of these is 4.
		Assert.Equal(4, DiscoUtils.GetMedianInt(new[] { 6, 1, 3, 9 }, 4));
		Assert.Equal(5, DiscoUtils.GetMedianInt(new[] { 9, 0, 0, 1, 0, 0, 5, 0 }, 7, 3));
		// Only the first three values count: sorted −30000, −2, 7 gives −2.
		Assert.Equal((short)-2, DiscoUtils.GetMedianShort(new short[] { 7, -30000, -2, 99 }, 3));
		DiscoUtils.Resolution(ResolutionPreset.HD, out int w, out int h);
		Assert.Equal((1280, 720), (w, h));
		DiscoUtils.Resolution((ResolutionPreset)99, out w, out h);
		// An unknown preset yields 0 by 0.
		Assert.Equal((0, 0), (w, h));
	}

	[Fact]
	public void ColorReplacementTestMakesItsTexturesOnWake()
	{
		var go = new GameObject("Replacement");
		go.SetActive(false);
		var test = go.AddComponent<ColorReplacementTest>();
		test.originalImage = Add<RawImage>("Original");
		test.colorReplacementImage = Add<RawImage>("Replacement");
		test.atlasTexture = new Texture2D(4, 4, TextureFormat.Alpha8, false);
		test.atlasOverlfowTexture = new Texture2D(2, 2, TextureFormat.Alpha8, false);
		test.atlasTexture.SetPixel(3, 3, Color.white);
		go.SetActive(true);

		var original = (Texture2D)test.originalImage.texture;
		Assert.Same(original, test.colorReplacementImage.texture);
		// Awake gives both images the same new 8-by-8 Alpha8 texture.
		Assert.Equal((8, 8, TextureFormat.Alpha8), (original.width, original.height, original.format));
		Assert.All(original.GetPixels32(), p => Assert.InRange(p.a, 0, 65));
		// The white pixel set before wake reads alpha 0 afterwards, so Awake has rewritten the
		// atlas.
		Assert.Equal(0, ((Color32)test.atlasTexture.GetPixel(3, 3)).a);
	}

	[Fact]
	public void JobSumsOnAWorkerThread()
	{
		// Run starts the job and fails the test unless its Update reports done within 60 seconds.
		var job = Run(new Job { inData = new[] { new Vector3(1, 0, 0), new Vector3(0, 2, 0) } }, 60);
		foreach (Vector3 v in job.inData)
			Assert.Equal((float.PositiveInfinity, float.PositiveInfinity, 0f), (v.x, v.y, v.z));
	}
}
