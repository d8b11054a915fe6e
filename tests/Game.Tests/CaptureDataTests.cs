/*
 * Exercises the capture-data tooling against an S3UtilityServer running in-process: the S3
 * interface, the data analyser, the corner labeller, the image loader and the regression
 * visualizer. The tests seed the server's folder on disk and then read it back directly. The
 * constructor points the engine's persistent and asset paths into the test folder, starts the
 * server and aims both S3Interface endpoints at it. Dispose restores the frame buffer length,
 * clears the signed-in user and stops the server. Components are built inactive, given their
 * serialized references, then activated, so their Awake and Start see a complete object.
 * Coroutines are driven by Run and the labeller by Settle.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using DiscoCapture;
using DiscoData;
using ICSharpCode.SharpZipLib.Zip;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Capture data against the S3 utility stand-in, started in-process on a free port.
/// </summary>
[Collection("Engine")]
public class CaptureDataTests : EngineTest
{
	/// <summary>
	/// Each test instance starts its own server, rooted at folder/server, so no server files carry
	/// over between tests.
	/// </summary>
	readonly S3UtilityServer server;
	/// <summary>
	/// Where CaptureImageLoader reads captures and where the analyser saves downloads. File names
	/// are appended directly, as in s3Data + "0.jpg".
	/// </summary>
	readonly string s3Data;
	// DataAnalyzer sets the capture's frame buffer to one frame.
	readonly int frameBufferLength = CaptureController.FrameBufferLength;

	public CaptureDataTests()
	{
		// Set first, because s3Data below is built from Application.dataPath.
		EngineHost.SetPaths(Path.Combine(folder, "persistent"), Path.Combine(folder, "Assets"));
		// On the server the device shows up as Test+Phone in capture paths and as Test_Phone in
		// the capture-data path.
		EngineHost.SetDeviceModel("Test Phone");
		s3Data = Application.dataPath + CaptureImageLoader.SavePath;
		Directory.CreateDirectory(Application.persistentDataPath);
		Directory.CreateDirectory(s3Data);
		// Port 0 lets the server take any free port; Endpoint then carries the port it actually
		// got.
		server = S3UtilityServer.Start(Path.Combine(folder, "server"), 0);
		// Both the utility endpoint and the bucket root point at the server, so uploads, listings
		// and metadata loads all land in its folder.
		S3Interface.S3UtilityEndpoint = S3Interface.bucketRoot = server.Endpoint;
	}

	/// <summary>
	/// Resets the statics these tests change, because the Engine collection lets them outlive this
	/// class.
	/// </summary>
	public override void Dispose()
	{
		// BuildAnalyzer's DataAnalyzer shortens the buffer to one frame, so the value saved at
		// construction is put back.
		CaptureController.FrameBufferLength = frameBufferLength;
		CurrentUser.instance = null;
		server.Stop();
		base.Dispose();
	}

	// a
	[Fact]
	public void Awake_ExtractsTheCaptureData_WhichColorDataReadsBeforeTheBundledOne()
	{
		// The bundled copy is what GetDatasetJsonFromDisk returns before any fetch, so reading
		// "fetched" afterwards proves the extracted file takes precedence.
		string bundled = Path.Combine(Application.streamingAssetsPath, "ColorData", "LatestColorData.json");
		Directory.CreateDirectory(Path.GetDirectoryName(bundled));
		File.WriteAllText(bundled, "bundled");
		// The zip has a single entry, LatestColorData.json, placed where the device's capture data
		// is looked up.
		string zip = Path.Combine(server.Folder, "captureData", "Test_Phone", "production");
		Directory.CreateDirectory(Path.GetDirectoryName(zip));
		using (ZipOutputStream stream = new ZipOutputStream(File.Create(zip))) {
			stream.PutNextEntry(new ZipEntry("LatestColorData.json"));
			stream.Write("fetched"u8);
		}
		Assert.Equal("bundled", ColorClassifierData.GetDatasetJsonFromDisk());

		// Building S3Interface and running one frame lets it fetch and extract the zip.
		BuildS3();
		EngineHost.RunFrame();

		Assert.Equal("fetched", ColorClassifierData.GetDatasetJsonFromDisk());
		// captureVersion records the extraction time in Unix seconds, and a one-minute window
		// allows for slow runs.
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		Assert.InRange(long.Parse(PrefsManager.instance.captureVersion), now - 60, now);
	}

	/// <summary>
	/// BuildS3 leaves the badge at scale 0.5 showing "?". A localhost endpoint then shows L and the
	/// zip-dev one S, both at scale 1. Any other endpoint keeps "?" but hides the badge at scale 0.
	/// </summary>
	[Theory]
	[InlineData("http://localhost:8080/", "L", 1f)]
	[InlineData("http://zip-dev.example/", "S", 1f)]
	[InlineData("http://s3-sync.example/", "?", 0f)]
	public void Start_ShowsTheEndpointsEnvironment(string endpoint, string text, float scale)
	{
		BuildS3();
		// Set after BuildS3 but before the frame, so Start reads this endpoint and not the
		// server's.
		S3Interface.S3UtilityEndpoint = endpoint;
		EngineHost.RunFrame();
		Assert.Equal(text, BloxelServerInterface.instance.envText.text);
		Assert.Equal(scale, BloxelServerInterface.instance.env.transform.localScale.x);
	}

	// b, and metadata on the server
	[Fact]
	public void UploadCaptureScreen_StoresTheJpegAndItsMetadata()
	{
		S3Interface s3 = BuildS3();
		// A minimal JPEG: the SOI marker, three payload bytes and the EOI marker. The server must
		// store it byte for byte.
		byte[] jpeg = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
		CapturedFrameMetaData metaData = Labelled(BoardPhoto.Pattern(), 0);
		Run(s3, s3.UploadCaptureScreen(1234, jpeg, metaData));

		// Capture 1234 is stored as 1234.jpg under the capture bucket's Android/Test+Phone folder.
		string image = Path.Combine(server.Folder, S3UtilityServer.CaptureBucket, "Android", "Test+Phone", "1234.jpg");
		Assert.Equal(jpeg, File.ReadAllBytes(image));
		CapturedFrameMetaData stored = new CapturedFrameMetaData();
		// LoadFromS3 is repeated inside Wait until hasBlockColorData turns true, so the test does
		// not depend on when the metadata becomes readable.
		Assert.True(Wait(() => { Run(s3, stored.LoadFromS3(server.Endpoint + S3UtilityServer.CaptureBucket + "/Android/Test+Phone/1234.jpg")); return stored.hasBlockColorData; }));
		Assert.Equal(metaData.cornerData, stored.cornerData);
		Assert.Equal(metaData.blockColors, stored.blockColors);

		// A capture with no metadata clears hasBlockColorData and resets cornerData to a new
		// instance's default, even on an object that had already loaded data.
		Run(s3, stored.LoadFromS3(server.Endpoint + S3UtilityServer.CaptureBucket + "/Android/Test+Phone/999.jpg"));
		Assert.False(stored.hasBlockColorData);
		Assert.Equal(new CapturedFrameMetaData().cornerData, stored.cornerData);
	}

	// c
	[Fact]
	public void Upload_PostsTheProjectFile_AndDeleteFileFromBucketRemovesIt()
	{
		S3Interface s3 = BuildS3();
		// SyncInfo writes board.json and signs in an active user, so the upload is allowed.
		ProjectSyncInfo syncInfo = SyncInfo(true);
		bool? result = null;
		Run(s3, s3.Upload(syncInfo, (success, info) => result = success));

		// The file lands in the account bucket at exactly syncInfo.s3, u7/boards/b1/board.json,
		// with its contents unchanged.
		string stored = Path.Combine(server.Folder, S3UtilityServer.AccountBucket, syncInfo.s3);
		Assert.True(result);
		Assert.Equal("{\"id\":\"b1\"}", File.ReadAllText(stored));
		Run(s3, s3.DeleteFileFromBucket(syncInfo));
		Assert.False(File.Exists(stored));
	}

	/// <summary>
	/// Either no active user or a missing disk file must make the callback report false without the
	/// account bucket ever being created.
	/// </summary>
	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void Upload_IsRefused_WhenNotSignedInOrTheFileIsMissing(bool active, bool fileExists)
	{
		S3Interface s3 = BuildS3();
		ProjectSyncInfo syncInfo = SyncInfo(fileExists);
		// Set after SyncInfo, which always signs in an active user.
		CurrentUser.instance.active = active;
		bool? result = null;
		Run(s3, s3.Upload(syncInfo, (success, info) => result = success));
		Assert.False(result);
		Assert.False(Directory.Exists(Path.Combine(server.Folder, S3UtilityServer.AccountBucket)));
	}

	// d, and the analyser's URL filter
	[Fact]
	public void DownloadAll_SavesTheCompletedLabelledCaptures()
	{
		// Only capture 1 qualifies: 2 is marked .complete but has no JSON, and 3 has JSON but is
		// not marked .complete.
		SeedCapture("1.jpg.complete", new byte[] { 1 }, Labelled(BoardPhoto.Pattern(), 0));
		SeedCapture("2.jpg.complete", new byte[] { 2 }, null);
		SeedCapture("3.jpg", new byte[] { 3 }, Labelled(BoardPhoto.Pattern(), 0));
		DataAnalyzer analyzer = BuildAnalyzer();
		// The analyser keeps just the complete capture that has metadata, listed as a full
		// endpoint URL.
		Assert.Equal(new[] { server.Endpoint + S3UtilityServer.CaptureBucket + "/Android/Test+Phone/1.jpg.complete" }, analyzer.URLs);

		// The analyser's button opens the download interstitial, and the interstitial's own button
		// starts the download; a frame runs between the two clicks.
		analyzer.uiButtonDownloadAll.onClick.Invoke();
		EngineHost.RunFrame();
		analyzer.downloadInterstitial.uiButtonDownloadAll.onClick.Invoke();
		Assert.True(Wait(() => analyzer.statusText.text == "Download and Save Complete."));

		// Saved captures are renumbered from 0 rather than kept as 1, and the JSON is written back
		// exactly as ToJson of the labels.
		Assert.Equal(new[] { "0.jpg", "0.json" }, Directory.GetFiles(s3Data).Select(Path.GetFileName).OrderBy(f => f));
		Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(s3Data + "0.jpg"));
		Assert.Equal(JsonUtility.ToJson(Labelled(BoardPhoto.Pattern(), 0)), File.ReadAllText(s3Data + "0.json"));
	}

	// e, and which captures the analyser counts
	[Fact]
	public void AnalyzeAllAndRecord_ComparesEachLabelledCaptureWithItsClassification()
	{
		BlockColor[,] blocks = BoardPhoto.Pattern();
		// Photo 0 and photo 1 use different noise seeds. Photo 2, copied below, is identical to
		// photo 0.
		BoardPhoto.Write(s3Data + "0.jpg", blocks, 1, Scale);
		BoardPhoto.Write(s3Data + "1.jpg", blocks, 2, Scale);
		// The second photo in warmer light, so the two colour temperatures differ.
		Texture2D warmer = new Texture2D(2, 2);
		// LoadImage resizes the 2x2 texture to the photo's size.
		warmer.LoadImage(File.ReadAllBytes(s3Data + "1.jpg"));
		warmer.SetPixels32(warmer.GetPixels32().Select(c => new Color32(c.r, c.g, (byte)(c.b * 0.9f), 255)).ToArray());
		File.WriteAllBytes(s3Data + "1.jpg", warmer.EncodeToPNG());
		// A copy of photo 0, which gets metadata with a misplaced corner.
		File.Copy(s3Data + "0.jpg", s3Data + "2.jpg");
		File.WriteAllText(s3Data + "0.json", JsonUtility.ToJson(Labelled(blocks, 0)));
		// Every bottom-row cell gets a label the photo does not show: red becomes orange and
		// anything else becomes red. That makes 13 of 169 cells wrong.
		BlockColor[,] wrongBottomRow = (BlockColor[,])blocks.Clone();
		for (int col = 0; col < 13; col++)
			wrongBottomRow[col, 0] = blocks[col, 0] == BlockColor.Red ? BlockColor.Orange : BlockColor.Red;
		File.WriteAllText(s3Data + "1.json", JsonUtility.ToJson(Labelled(wrongBottomRow, 0)));
		CapturedFrameMetaData unplaced = Labelled(blocks, 0);
		// Moving corner 0's x to 320, the photo's centre column, means these corners no longer
		// frame the board.
		unplaced.cornerData[0] = 320;
		File.WriteAllText(s3Data + "2.json", JsonUtility.ToJson(unplaced));
		DataAnalyzer analyzer = BuildAnalyzer();

		analyzer.uiButtonAnalyzeAndRecord.onClick.Invoke();
		// Analysis gets a longer limit, 60, than the other waits.
		Assert.True(Wait(() => analyzer.statusText.text.StartsWith("Analysis complete"), 60));

		// Both fields are private and read by reflection. Only two of the three captures are
		// counted, and the total equals the bottom row's error, 13 / 169 * 100 ≈ 7.69, checked to
		// 6 decimals.
		Assert.Equal(2, Field<int>(analyzer, "totalImages"));
		Assert.Equal(13 / 169.0 * 100, Field<double>(analyzer, "totalPercentages"), 6);
		// One colour-curve point per cell per counted capture: 2 × 169 = 338.
		Assert.Equal(2 * 169, DataAnalyzer.ColorCurveData.Count);
		// The JSON dump written to dataPath carries each capture's colour temperature under "cct".
		Assert.Contains("\"cct\"", File.ReadAllText(Application.dataPath + "/AllTheCaptureJSON.json"));
		// The warmest capture's white cells are plotted in the last column.
		Color32[] hues = ((Texture2D)analyzer.visualizer.channelDisplays[0].texture).GetPixels32();
		// Scans every row of the hue texture's last column for a pixel that is not fully
		// transparent. Indexing is row-major: y * width + width − 1.
		Assert.Contains(Enumerable.Range(0, PixelDataVisualizer.TextureHeight), y => hues[y * PixelDataVisualizer.TextureWidth + PixelDataVisualizer.TextureWidth - 1].a > 0);
	}

	/// <summary>
	/// The crop for 1000×1000 is 1000×750 and for 1280×720 is 960×720; 800×600 is kept whole.
	/// </summary>
	[Theory]
	[InlineData(800, 600)]    // 4:3 already: all of it
	[InlineData(1000, 1000)]  // the middle 750 rows
	[InlineData(1280, 720)]   // the middle 960 columns
	public void ImageLoader_TakesTheCentre4To3OfALargerImage(int width, int height)
	{
		// Green inside the centre 4:3, red around it.
		int cropWidth = Math.Min(width, height * 4 / 3), cropHeight = Math.Min(height, width * 3 / 4);
		// A pixel is green when its centre lies inside the centred crop. For 1280 wide that is
		// columns 160 to 1119, since |x + 0.5 − 640| < 480.
		Color32[] pixels = new Color32[width * height];
		for (int i = 0; i < pixels.Length; i++)
			pixels[i] = Math.Abs(i % width + 0.5f - width / 2f) < cropWidth / 2f && Math.Abs(i / width + 0.5f - height / 2f) < cropHeight / 2f
				? new Color32(0, 255, 0, 255) : new Color32(255, 0, 0, 255);
		Texture2D image = new Texture2D(width, height, TextureFormat.RGB24, false);
		image.SetPixels32(pixels);
		File.WriteAllBytes(s3Data + "0.jpg", image.EncodeToPNG());
		// One frame lets the loader start up before it is used.
		CaptureImageLoader loader = Add<CaptureImageLoader>("CaptureImageLoader");
		EngineHost.RunFrame();

		// A 640×480 three-channel target into which the crop is loaded.
		OpenCVForUnity.Mat mat = new OpenCVForUnity.Mat(480, 640, OpenCVForUnity.CvType.CV_8UC3);
		Assert.True(loader.LoadImageFromDiskIntoMat(s3Data + "0.jpg", mat));
		byte[] corner = new byte[3];
		// Pixels one in from each corner of the mat must be pure green, so no red border survived.
		// Since only green is set, RGB and BGR order read the same.
		foreach ((int row, int col) in new[] { (1, 1), (1, 638), (478, 1), (478, 638) }) {
			mat.get(row, col, corner);
			Assert.Equal(new byte[] { 0, 255, 0 }, corner);
		}
	}

	// f, and the labeller's URL filter
	[Fact]
	public void Labeller_SavesDraggedCornersAndMarksComplete_AndDeletes()
	{
		BlockColor[,] blocks = BoardPhoto.Pattern();
		// The board is drawn at Scale pixels per unit, and its bytes are reused for all three
		// captures.
		byte[] photo = File.ReadAllBytes(BoardPhoto.Write(Path.Combine(folder, "photo.png"), blocks, 1, Scale));
		// Capture 4 is complete and must be skipped. Capture 5's corners are inset by 12 px, which
		// the drags below undo. Capture 6 has no metadata.
		SeedCapture("4.jpg.complete", photo, Labelled(blocks, 0));
		SeedCapture("5.jpg", photo, Labelled(blocks, 12));
		SeedCapture("6.jpg", photo, null);
		// The scene is loaded again: the first labeller is gone and the new one sets itself up.
		UnityEngine.Object.Destroy(BuildLabeller().gameObject);
		// The frame lets Destroy take effect before the second labeller is built.
		EngineHost.RunFrame();
		ChoosyCornerController labeller = BuildLabeller();
		Settle(labeller);
		// _URLs is private and holds the incomplete captures 5 and 6 in an order the test does not
		// rely on.
		string[] urls = Field<string[]>(labeller, "_URLs");
		Assert.Equal(new[] { "5.jpg", "6.jpg" }, urls.Select(u => u.Substring(u.LastIndexOf('/') + 1)).OrderBy(u => u));
		// The drags are meant for capture 5, so the index steps on when 6 came first.
		if (urls[0].EndsWith("6.jpg")) labeller.IncrementS3UrlIndex();
		Settle(labeller);

		// Each corner moves 12 px outward, cancelling the inset: top-left goes up-left, top-right
		// up-right, bottom-right down-right, bottom-left down-left. Corner 2 goes 13 down and is
		// then nudged up from its zoom panel.
		Drag(labeller, 0, -12, -12);
		Drag(labeller, 1, 12, -12);
		Drag(labeller, 2, 12, 13);
		Nudge(labeller, 2, Vector2.up);
		Drag(labeller, 3, -12, 12);
		// With the corners back on the board, every cell of the perspective-corrected image shows
		// its labelled colour.
		Assert.Equal(blocks, WarpedCells(labeller));
		labeller.uiButtonSaveMetaData.onClick.Invoke();
		Settle(labeller);

		string captures = Path.Combine(server.Folder, S3UtilityServer.CaptureBucket, "Android", "Test+Phone");
		CapturedFrameMetaData saved = new CapturedFrameMetaData();
		saved.LoadFromDisk(Path.Combine(captures, "5.json"));
		// The saved corners equal the non-inset ones, so the drags put them back on the photo's
		// board corners.
		Assert.Equal(Labelled(blocks, 0).cornerData, saved.cornerData);
		Assert.Equal(Labelled(blocks, 0).blockColors, saved.blockColors);

		// After the last capture of the list is saved, nothing is loaded until the user steps back.
		labeller.DecrementUrlIndex();
		Settle(labeller);
		// The final listing shows 6.jpg gone and 5 renamed to 5.jpg.complete beside its new JSON.
		labeller.uiButtonDelete.onClick.Invoke();
		Settle(labeller);
		Assert.Equal(new[] { "4.jpg.complete", "4.json", "5.jpg.complete", "5.json" }, Directory.GetFiles(captures).Select(Path.GetFileName).OrderBy(f => f));
	}

	// g
	[Fact]
	public void RegressionVisualizer_PlotsTheColorDataInPersistentDataPath()
	{
		string[] names = { "red", "orange", "yellow", "green", "blue", "purple", "pink", "white" };
		// Every colour's curve runs straight from 2000 K to 8000 K, and colour i goes from i*10 to
		// i*10 + 30 on the channel.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "LatestColorData.json"), "{\"minCCT\":2000,\"maxCCT\":8000,"
			+ string.Join(",", names.Select((n, i) => "\"" + n + "\":{\"cctVals\":[2000,8000],\"channelVals\":[" + (i * 10) + "," + (i * 10 + 30) + "]}")) + "}");
		RegressionVisualizer visualizer = BuildVisualizer();

		// 60 units over a CCT span of 6000 and a channel span of 0..100.
		for (int i = 0; i < 8; i++) {
			// Time is 20 + (cct − 2000) / 6000 * 60, so 2000 K gives 20 and 8000 K gives 80. Value
			// is channel * 0.6, so pink (i = 6) goes from 36 to 54. Rounding to 4 places absorbs
			// float error.
			Keyframe[] keys = visualizer.colorCurves[i].keys;
			Assert.Equal(new[] { 20f, 80f }, keys.Select(k => k.time));
			Assert.Equal(new[] { i * 6f, i * 6f + 18 }, keys.Select(k => (float)Math.Round(k.value, 4)));
		}
	}

	// g, on the first run, before any colour data was fetched: the bundled copy
	[Fact]
	public void RegressionVisualizer_PlotsTheBundledColorDataWhenNoneWasFetched()
	{
		Directory.CreateDirectory(Path.Combine(Application.dataPath, "StreamingAssets", "ColorData"));
		// The copy goes under dataPath/StreamingAssets, since persistentDataPath holds no colour
		// data in this test.
		File.Copy(Path.Combine(AssetsPath, "StreamingAssets", "ColorData", "LatestColorData.json"), Path.Combine(Application.dataPath, "StreamingAssets", "ColorData", "LatestColorData.json"));
		RegressionVisualizer visualizer = BuildVisualizer();
		// Its six points a colour, 2500 to 10000 K.
		Assert.All(visualizer.colorCurves, curve => Assert.Equal(new[] { 20f, 80f }, new[] { curve.keys[0].time, curve.keys[5].time }));
		// Falling back to the bundled file must not log any error.
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void NoisyCornersMoveEveryCoordinate()
	{
		// Seeded so that the noise repeats from run to run.
		CapturedFrameMetaData.InitRandomCornerNoise(7);
		CapturedFrameMetaData metaData = Labelled(BoardPhoto.Pattern(), 0);
		float[] before = (float[])metaData.cornerData.Clone();
		metaData.AddNoiseToCornerData();
		// All eight numbers, the x and y of four corners, must change.
		Assert.All(Enumerable.Range(0, 8), i => Assert.NotEqual(before[i], metaData.cornerData[i]));
	}

	/// <summary>
	/// Each case puts one mismatch at cell [3,4], and that mismatch must increment exactly one of
	/// the five counters.
	/// </summary>
	[Theory]
	[InlineData(BlockColor.Blank, BlockColor.Red, 0)]
	[InlineData(BlockColor.Red, BlockColor.Blank, 1)]
	[InlineData(BlockColor.White, BlockColor.Red, 2)]
	[InlineData(BlockColor.Red, BlockColor.White, 3)]
	[InlineData(BlockColor.Red, BlockColor.Green, 4)]
	public void CompareBlockColors_CountsEachMismatchInItsFirstCategory(BlockColor expected, BlockColor classified, int category)
	{
		BlockColor[,] labels = BoardPhoto.Pattern();
		labels[3, 4] = expected;
		CapturedFrameMetaData metaData = Labelled(labels, 0);
		BlockColor[,] captured = (BlockColor[,])labels.Clone();
		captured[3, 4] = classified;

		// Comparison succeeds because this metadata carries labels.
		Assert.True(metaData.CompareBlockColors(captured, out CaptureData data));
		int[] counts = { data.numBlankAsBlocks, data.numBlocksAsBlank, data.numWhiteAsColor, data.numColorAsWhite, data.numColorsMisclassified };
		Assert.Equal(Enumerable.Range(0, 5).Select(i => i == category ? 1 : 0), counts);
		// One wrong cell out of 169 is 100 / 169 ≈ 0.59 percent.
		Assert.Equal(100 / 169.0, data.percentError, 9);
		// A fresh instance with no labels refuses to compare.
		Assert.False(new CapturedFrameMetaData().CompareBlockColors(captured, out data));
	}

	// Pixels per board unit of the photos.
	const float Scale = 1.05f;

	// Metadata for a BoardPhoto capture: its board corners (moved inward by inset pixels) and labels.
	static CapturedFrameMetaData Labelled(BlockColor[,] blocks, float inset)
	{
		// BoardPhoto centres the board at (320, 240). half is its half-width in photo pixels, so
		// the corners run clockwise from top-left in y-down image coordinates.
		float half = new DiscoGameBoard().centerToCorner() * Scale - inset;
		CapturedFrameMetaData metaData = new CapturedFrameMetaData { deviceName = "Test Phone" };
		metaData.cornerData = new[] { 320 - half, 240 - half, 320 + half, 240 - half, 320 + half, 240 + half, 320 - half, 240 + half };
		metaData.SetBlockColors(blocks);
		return metaData;
	}

	/// <summary>
	/// The JSON is named by the part before the first dot, so 1.jpg.complete pairs with 1.json.
	/// Without metadata, only the image is written.
	/// </summary>
	void SeedCapture(string name, byte[] image, CapturedFrameMetaData metaData)
	{
		string folder = Path.Combine(server.Folder, S3UtilityServer.CaptureBucket, "Android", "Test+Phone");
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, name), image);
		if (metaData != null)
			File.WriteAllText(Path.Combine(folder, name.Substring(0, name.IndexOf('.')) + ".json"), JsonUtility.ToJson(metaData));
	}

	/// <summary>
	/// Writes the project file only when asked, but always signs in the active user u7, whose id
	/// starts the object key.
	/// </summary>
	ProjectSyncInfo SyncInfo(bool fileExists)
	{
		string file = Path.Combine(folder, "board.json");
		if (fileExists) File.WriteAllText(file, "{\"id\":\"b1\"}");
		CurrentUser.instance = new CurrentUser { active = true, account = new UserAccount { role = 1, serverID = "u7", userName = "Ada" } };
		return new ProjectSyncInfo { disk = file, s3 = "u7/boards/b1/board.json" };
	}

	/// <summary>
	/// Each object stays inactive until its references are set, so Awake sees them. The badge
	/// starts at scale 0.5 with "?" so that Start's change is visible. The method is internal so
	/// that CaptureTests can reuse it.
	/// </summary>
	internal static S3Interface BuildS3()
	{
		GameObject badge = new GameObject("BloxelServerInterface");
		badge.SetActive(false);
		BloxelServerInterface server = badge.AddComponent<BloxelServerInterface>();
		server.env = new GameObject("Env");
		server.env.transform.localScale = Vector3.one * 0.5f;
		server.envText = server.env.AddComponent<TextMeshProUGUI>();
		server.envText.text = "?";
		badge.SetActive(true);
		GameObject go = new GameObject("S3Interface");
		go.SetActive(false);
		S3Interface s3 = go.AddComponent<S3Interface>();
		go.SetActive(true);
		return s3;
	}

	DataAnalyzer BuildAnalyzer()
	{
		// File.Copy throws if the target exists, so this runs once per test.
		File.Copy(Path.Combine(AssetsPath, "StreamingAssets", "ColorData", "LatestColorData.json"), Path.Combine(Application.persistentDataPath, "LatestColorData.json"));
		BuildS3();
		// The CaptureController created here is the one whose buffer length the analyser changes;
		// Dispose restores it.
		new GameObject("CaptureController").AddComponent<CaptureController>();
		GameObject go = new GameObject("DataAnalyzer");
		go.SetActive(false);
		DataAnalyzer analyzer = go.AddComponent<DataAnalyzer>();
		analyzer.uiButtonDownloadAll = Add<Button>("Button");
		analyzer.uiButtonAnalyzeAll = Add<Button>("Button");
		analyzer.uiButtonAnalyzeAndRecord = Add<Button>("Button");
		analyzer.statusText = Add<Text>("Text");
		analyzer.imageLoader = go.AddComponent<CaptureImageLoader>();
		GameObject popup = new GameObject("DownloadInterstitial");
		popup.SetActive(false);
		analyzer.downloadInterstitial = popup.AddComponent<S3DownloadInterstitial>();
		analyzer.downloadInterstitial.uiButtonDownloadAll = Add<Button>("Button");
		analyzer.downloadInterstitial.uiButtonCancel = Add<Button>("Button");
		analyzer.visualizer = new GameObject("PixelDataVisualizer").AddComponent<PixelDataVisualizer>();
		for (int i = 0; i < PixelDataVisualizer.ChannelCount; i++) {
			analyzer.visualizer.channelDisplays[i] = Add<RawImage>("RawImage");
			analyzer.visualizer.channelButtons[i] = Add<Button>("Button");
		}
		go.SetActive(true);
		// The analyser fills URLs only after listing the server, so the wait makes sure the list
		// is ready.
		Assert.True(Wait(() => analyzer.URLs != null));
		return analyzer;
	}

	/// <summary>
	/// One GraphPoint serves as both prefabs. A frame runs Start, which reads the colour data.
	/// </summary>
	static RegressionVisualizer BuildVisualizer()
	{
		GameObject go = new GameObject("Curves");
		go.SetActive(false);
		RegressionVisualizer visualizer = go.AddComponent<RegressionVisualizer>();
		GraphPoint point = new GameObject("Point").AddComponent<GraphPoint>();
		point.selfTransform = point.transform;
		point.spriteRenderer = point.gameObject.AddComponent<SpriteRenderer>();
		visualizer.pointPrefab = visualizer.medianPointPrefab = point;
		go.SetActive(true);
		EngineHost.RunFrame();
		return visualizer;
	}

	/// <summary>
	/// Fills every UI reference before activation. The zoom panels are 256 px square, the size
	/// Nudge scales its clicks by. The loading overlay starts shown and the saving overlay hidden,
	/// which is what Settle watches.
	/// </summary>
	static ChoosyCornerController BuildLabeller()
	{
		BuildS3();
		GameObject go = new GameObject("ChoosyCornerController");
		go.SetActive(false);
		ChoosyCornerController labeller = go.AddComponent<ChoosyCornerController>();
		labeller.cornerCamera = new GameObject("CornerCamera").AddComponent<Camera>();
		labeller.displayImage = Add<RawImage>("RawImage");
		labeller.perspectiveCorrectedDisplayImage = Add<RawImage>("RawImage");
		labeller.corners = new RectTransform[4];
		labeller.cornerZoomDisplays = new RawImage[4];
		for (int i = 0; i < 4; i++) {
			labeller.corners[i] = Add<RawImage>("RawImage").rectTransform;
			labeller.corners[i].gameObject.AddComponent<BoardCorner>();
			labeller.cornerZoomDisplays[i] = Add<RawImage>("RawImage");
			labeller.cornerZoomDisplays[i].rectTransform.sizeDelta = new Vector2(256, 256);
			labeller.cornerZoomDisplays[i].gameObject.AddComponent<CornerZoomDisplay>().cornerIndex = i;
		}
		labeller.blockColorDisplay = Add<Image>("Image").rectTransform;
		labeller.blockColorDisplay.gameObject.AddComponent<CanvasGroup>();
		labeller.gameBoardBlockPrefab = Add<Image>("Image").rectTransform;
		labeller.uiButtonResetCorners = Add<Button>("Button");
		labeller.uiButtonSaveMetaData = Add<Button>("Button");
		labeller.uiButtonDelete = Add<Button>("Button");
		labeller.uiButtonToggleBlockDisplay = Add<Button>("Button");
		labeller.loadingOverlay = new GameObject("Loading");
		labeller.savingOverlay = new GameObject("Saving");
		labeller.savingOverlay.SetActive(false);
		go.SetActive(true);
		return labeller;
	}

	// Corner i by dx, dy image pixels (y down), as the pointer drags it.
	static void Drag(ChoosyCornerController labeller, int i, float dx, float dy)
	{
		BoardCorner handle = labeller.corners[i].GetComponent<BoardCorner>();
		// Unity's y runs up, so the downward dy is negated. One begin, one drag carrying the full
		// delta, and one end.
		Vector2 delta = new Vector2(dx, -dy);
		handle.OnBeginDrag(new PointerEventData { position = Vector2.zero, delta = Vector2.zero });
		handle.OnDrag(new PointerEventData { position = delta, delta = delta });
		handle.OnEndDrag(new PointerEventData { position = delta, delta = Vector2.zero });
	}

	// A click near the middle of the side of corner i's zoom panel.
	static void Nudge(ChoosyCornerController labeller, int i, Vector2 direction)
	{
		RawImage panel = labeller.cornerZoomDisplays[i];
		// 0.4 of the way from the centre toward a side, so Vector2.up clicks at (128, 230.4).
		Vector2 at = new Vector2(0.5f + 0.4f * direction.x, 0.5f + 0.4f * direction.y);
		panel.GetComponent<CornerZoomDisplay>().OnPointerClick(new PointerEventData { position = new Vector2(at.x * 256, at.y * 256) });
	}

	// The block whose photo colour is nearest to each cell centre of the warp, [col, row], row 0 at the bottom.
	static BlockColor[,] WarpedCells(ChoosyCornerController labeller)
	{
		Texture2D warp = (Texture2D)labeller.perspectiveCorrectedDisplayImage.texture;
		// Nine references: the first seven block colours, then BoardPhoto's white and hole colours
		// (238/255 ≈ 0.93 and 28/255 ≈ 0.11). The winning index is cast to BlockColor.
		Color[] references = ColorVisualizer.blockColorArrayRGB.Take(7).Concat(new[] { new Color(0.93f, 0.93f, 0.93f), new Color(0.11f, 0.11f, 0.12f) }).ToArray();
		DiscoGameBoard board = new DiscoGameBoard();
		// Pixels per board unit, taking the warp's height as the full board, 2 * centerToCorner.
		float unit = warp.height / 2f / board.centerToCorner();
		BlockColor[,] cells = new BlockColor[13, 13];
		for (int col = 0; col < 13; col++) {
			for (int row = 0; row < 13; row++) {
				// Cell centre: from the grid corner, half a cube plus col pitches of cube plus
				// gutter.
				float x = warp.width / 2f + (-board.centerToGridCorner() + board.cubeUnits / 2 + col * (board.cubeUnits + board.cubeGutter)) * unit;
				float y = warp.height / 2f + (-board.centerToGridCorner() + board.cubeUnits / 2 + row * (board.cubeUnits + board.cubeGutter)) * unit;
				// GetPixel counts y from the bottom, so row 0 is the bottom row.
				Color c = warp.GetPixel((int)x, (int)y);
				// The nearest reference is chosen by squared RGB distance.
				cells[col, row] = (BlockColor)Enumerable.Range(0, 9).OrderBy(i => Math.Pow(c.r - references[i].r, 2) + Math.Pow(c.g - references[i].g, 2) + Math.Pow(c.b - references[i].b, 2)).First();
			}
		}
		return cells;
	}

	static void Settle(ChoosyCornerController labeller)
	{
		// Counts consecutive polls with both overlays off and stops after more than 100, so a
		// short gap between a load and a save does not count as settled.
		int quiet = 0;
		Wait(() => {
			quiet = labeller.loadingOverlay.activeSelf || labeller.savingOverlay.activeSelf ? 0 : quiet + 1;
			return quiet > 100;
		});
	}

	static T Field<T>(object target, string name)
	{
		// A wrong name makes GetField return null, and the GetValue call then throws.
		return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	static void Run(MonoBehaviour host, IEnumerator routine)
	{
		bool done = false;
		// The wrapper sets done only after the routine, including its nested yields, has finished.
		host.StartCoroutine(Then(routine, () => done = true));
		Assert.True(Wait(() => done));
	}

	static IEnumerator Then(IEnumerator routine, Action after)
	{
		yield return routine;
		after();
	}
}
