/*
 * Checks the capture pipeline end to end and the rules beneath it. End-to-end tests feed
 * BoardPhoto images to a DeviceCameraController through EngineHost, run frames until
 * CaptureController raises ProcessComplete, and compare capturedBlocks with the drawn pattern. One
 * of them also uploads the capture to an in-process S3UtilityServer. The remaining tests call
 * ColorClassifier, ColorClassifierData, ThresholdLUT, BoardUtils and the colour-temperature
 * estimator directly with handcrafted inputs. The constructor and Dispose both reset FlipCamera,
 * the buffer length of four and the bundled colour data, because these statics outlive a test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DiscoCapture;
using OpenCVForUnity;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class CaptureTests : EngineTest
{
	public CaptureTests()
	{
		ProcessorEnvironment.FlipCamera = false;
		CaptureController.FrameBufferLength = 4;
		ColorClassifierData.Initialize();
		LoadBundledColorData();
	}

	public override void Dispose()
	{
		base.Dispose();
		ProcessorEnvironment.FlipCamera = false;
		CaptureController.FrameBufferLength = 4;
		LoadBundledColorData();
	}

	static void LoadBundledColorData()
	{
		// Reads from the project's assets through AssetsPath, not from the test folder.
		ColorClassifierData.SetServerDataFromJSON(File.ReadAllText(Path.Combine(AssetsPath, "StreamingAssets", "ColorData", "LatestColorData.json")));
	}

	// ---- the job: camera photo in, blocks out ----

	[Theory]
	[InlineData(ProcessorEnvironment.Type.Grid)]
	[InlineData(ProcessorEnvironment.Type.Edge)]
	public void CameraPhotoOfABoardComesOutAsItsBlocks(ProcessorEnvironment.Type detection)
	{
		// Both detection types must recover the same board.
		ProcessorEnvironment.DetectionType = detection;
		BlockColor[,] blocks = BoardPhoto.Pattern();
		EngineHost.SetCameraImages(BoardPhoto.Write(Path.Combine(folder, "board.png"), blocks));
		GameObject go = new GameObject("Capture");
		go.SetActive(false);
		go.AddComponent<DeviceCameraController>();
		CaptureController controller = go.AddComponent<CaptureController>();
		go.SetActive(true);
		int passes = 0;
		bool complete = false;
		controller.OnCaptureEvent += e => { passes++; complete |= e == CaptureEvent.ProcessComplete; };

		// Paused (the template picker is showing): frames arrive, nothing is processed.
		controller.shouldProcess = false;
		// Eight frames fill a buffer of four twice over, yet no event may fire.
		EngineHost.RunFrames(8);
		Assert.Equal(0, passes);

		controller.shouldProcess = true;
		// On failure, the engine's logged errors become the assertion message.
		Assert.True(EngineHost.RunUntil(() => complete, 20), string.Join("\n", EngineHost.Errors));
		Assert.Equal(blocks, controller.capturedBlocks);
		Assert.Equal(blocks, ColorClassifier.BlockColors);
		// At 0.8 px per unit, half the board is about 160 px around (320, 240). So the first
		// corner's x is near 160 and the third corner's y near 400.
		Assert.InRange(ProcessorEnvironment.BoardCorners[0].x, 155, 165);
		Assert.InRange(ProcessorEnvironment.BoardCorners[2].y, 395, 405);

		// A frame with no board in it changes nothing.
		EngineHost.SetCameraImages(BoardPhoto.Write(Path.Combine(folder, "table.png"), null));
		passes = 0;
		EngineHost.RunFrames(12);
		Assert.Equal(0, passes);
		Assert.Equal(blocks, controller.capturedBlocks);
		Assert.Empty(EngineHost.Errors);
	}

	[Fact]
	public void AFlippedCameraIsTurnedBackOnce()
	{
		ProcessorEnvironment.FlipCamera = true;
		// turned is the pattern rotated 180°: [col, row] moves to [12 − col, 12 − row].
		BlockColor[,] blocks = BoardPhoto.Pattern(), turned = new BlockColor[13, 13];
		for (int col = 0; col < 13; col++)
			for (int row = 0; row < 13; row++)
				turned[12 - col, 12 - row] = blocks[col, row];
		EngineHost.SetCameraImages(BoardPhoto.Write(Path.Combine(folder, "turned.png"), turned));
		Assert.Equal(blocks, CaptureUntilComplete().capturedBlocks);
	}

	[Fact]
	public void ACameraGivingItsNearestSizeInsteadOfTheAskedOneStartsTheCapture()
	{
		ProcessorEnvironment.DetectionType = ProcessorEnvironment.Type.Edge;
		// The camera delivers 800×600 at 1 px per unit instead of the 640×480 asked for.
		EngineHost.SetCameraImages(BoardPhoto.Write(Path.Combine(folder, "board.png"), BoardPhoto.Pattern(), 1, 1f, 800, 600));
		CaptureUntilComplete();
		// The preview takes the camera's width, and the third corner's x near 600 (400 + 200)
		// shows that corners are measured at that size.
		Assert.Equal(800, CaptureController.PreviewWidth);
		Assert.InRange(ProcessorEnvironment.BoardCorners[2].x, 595, 605);
	}

	static CaptureController CaptureUntilComplete()
	{
		// Unlike the theory, components go onto an active object, so each one starts as soon as it
		// is added.
		GameObject go = new GameObject("Capture");
		go.AddComponent<DeviceCameraController>();
		CaptureController controller = go.AddComponent<CaptureController>();
		bool complete = false;
		controller.OnCaptureEvent += e => complete |= e == CaptureEvent.ProcessComplete;
		Assert.True(EngineHost.RunUntil(() => complete, 20), string.Join("\n", EngineHost.Errors));
		return controller;
	}

	[Fact]
	public void RedHuesAcrossZeroAreMadeOneRun()
	{
		CaptureServerData data = JsonUtility.FromJson<CaptureServerData>(Curves(100, 100));
		// Red's hues 359, 1 and 358 straddle zero. Only the 1 moves, by 360, so the three form one
		// run near 360.
		data.red.channelVals = new double[] { 359, 1, 358 };
		data.CorrectHueAngleWraparound();
		Assert.Equal(new double[] { 359, 361, 358 }, data.red.channelVals);
	}

	[Fact]
	public void AnAllowedCaptureIsUploadedWithItsCornersAndBlocks()
	{
		S3UtilityServer server = S3UtilityServer.Start(Path.Combine(folder, "server"), 0);
		// The finally block stops the server and clears the user even when an assertion fails.
		try {
			S3Interface.S3UtilityEndpoint = server.Endpoint;
			S3Interface.Captures = 0;
			EngineHost.SetDeviceModel("Test Phone");
			CurrentUser.instance = new CurrentUser { account = new UserAccount { role = 5 } };
			CaptureDataTests.BuildS3();
			ProcessorEnvironment.DetectionType = ProcessorEnvironment.Type.Grid;
			BlockColor[,] blocks = BoardPhoto.Pattern();
			EngineHost.SetCameraImages(BoardPhoto.Write(Path.Combine(folder, "board.png"), blocks));
			GameObject go = new GameObject("Capture");
			go.AddComponent<DeviceCameraController>();
			CaptureController controller = go.AddComponent<CaptureController>();
			// After the first ProcessComplete, &= keeps shouldProcess false, so exactly one
			// capture is processed and uploaded.
			controller.OnCaptureEvent += e => controller.shouldProcess &= e != CaptureEvent.ProcessComplete;

			string captures = Path.Combine(server.Folder, S3UtilityServer.CaptureBucket, "Android", "Test+Phone");
			// Waits until exactly one metadata JSON appears in the device folder.
			Assert.True(Wait(() => Directory.Exists(captures) && Directory.GetFiles(captures, "*.json").Length == 1, 20));
			CapturedFrameMetaData stored = JsonUtility.FromJson<CapturedFrameMetaData>(File.ReadAllText(Directory.GetFiles(captures, "*.json")[0]));
			CapturedFrameMetaData expected = new CapturedFrameMetaData();
			expected.SetBlockColors(blocks);
			Assert.Equal(expected.blockColors, stored.blockColors);
			Assert.Equal("Test Phone", stored.deviceName);
			// cornerData holds x, y pairs, so index 0 is the top-left x and index 5 the
			// bottom-right y. They are near 160 and 400, as in the direct capture test.
			Assert.InRange(stored.cornerData[0], 155, 165);
			Assert.InRange(stored.cornerData[5], 395, 405);
			Texture2D photo = new Texture2D(2, 2, TextureFormat.RGB24, false);
			Assert.True(photo.LoadImage(File.ReadAllBytes(Directory.GetFiles(captures, "*.jpg")[0])));
			// The uploaded photo keeps the camera's 480 rows.
			Assert.Equal(480, photo.height);
		}
		finally {
			server.Stop();
			CurrentUser.instance = null;
		}
	}

	// ---- the rules it rests on ----

	[Theory]
	[InlineData(80, 70, 200, 3, BlockColor.Blank)]  // darker than the board around it
	[InlineData(80, 200, 20, 3, BlockColor.White)]  // low saturation
	[InlineData(80, 79, 40, 6, BlockColor.Pink)]    // within the blank threshold of the board: a block, and the hue decides
	public void BlankIsTestedFirstThenWhiteThenHue(byte boardAround, byte val, byte sat, int hueIndex, BlockColor expected)
	{
		// Default thresholds and a single frame at 6000 K, so every lookup has data.
		ColorClassifierData.Thresholds = new ThresholdLUT();
		ColorClassifierData.Thresholds.InitDefaultThresholds();
		ColorClassifierData.FinalCCTs = new float[] { 6000 };
		// Only cell [4, 9] gets a board-brightness sample, which is the cell this ROI reads.
		OriginalBlankClassifier.GridBrighnessMap = new byte[13, 13][];
		OriginalBlankClassifier.GridBrighnessMap[4, 9] = new byte[] { boardAround };
		ColorClassifier.RoiData roi = new ColorClassifier.RoiData(4, 9, 0, null);
		roi.avgVal = val;
		roi.avgSat = sat;
		roi.SetFinalHue(hueIndex, 0);
		roi.CalculateBlockColor();
		Assert.Equal(expected, roi.blockColor);
	}

	[Theory]
	[InlineData("GRR", 0, BlockColor.Red)]    // most frequent colour; red's hue wraps round 180
	[InlineData("RGW", 1, BlockColor.White)]  // a tie goes to the later frame
	public void BlocksAreVotedOverTheBufferedFrames(string frames, int startIndex, BlockColor expected)
	{
		CaptureController.FrameBufferLength = frames.Length;
		LoadBundledColorData();
		new GameObject("Capture").AddComponent<CaptureController>();
		// An HSV mat instead of a photo: setTo fills every pixel, so all 169 cells see the same
		// colour.
		Mat hsv = new Mat(480, 480, CvType.CV_8UC3);
		ColorClassifier.Initialize(hsv, new DiscoGameBoard(), frames.Length);
		for (int i = 0; i < frames.Length; i++) {
			// Whole frames of one colour: every cell is as bright as the board around it.
			hsv.setTo(frames[i] == 'R' ? new Scalar(2, 200, 200) : frames[i] == 'G' ? new Scalar(62, 200, 190) : new Scalar(20, 8, 220));
			EngineHost.RunFrame();  // time runs on, so the pass completes and leaves no state behind
			// Frame i is stored in buffer slot i at 6000 K.
			ColorClassifier.CopyFrameToBuffer(i, 6000);
		}
		ColorClassifier.SetCCTNotchOffset(0);
		ColorClassifier.ClassifyAllBlocks(true, startIndex);
		// Every cell must get the voted colour.
		Assert.All(ColorClassifier.BlockColors.Cast<BlockColor>(), c => Assert.Equal(expected, c));
	}

	[Theory]
	[InlineData(false, 0)]
	[InlineData(true, 2)]
	public void CornersSortClockwiseFromTopLeftAndTurnWhenFlipped(bool flip, int shift)
	{
		ProcessorEnvironment.FlipCamera = flip;
		OpenCVForUnity.Point[] expected = { new OpenCVForUnity.Point(100, 50), new OpenCVForUnity.Point(300, 60), new OpenCVForUnity.Point(310, 250), new OpenCVForUnity.Point(90, 240) };
		OpenCVForUnity.Point[] sorted = { new OpenCVForUnity.Point(), new OpenCVForUnity.Point(), new OpenCVForUnity.Point(), new OpenCVForUnity.Point() };
		MatOfPoint2f quad = new MatOfPoint2f();
		// The quad is given scrambled: bottom-right, top-left, bottom-left, top-right.
		quad.fromArray(new[] { expected[2], expected[0], expected[3], expected[1] });
		// The second sort into the same array must not disturb the corners it reads.
		for (int pass = 0; pass < 2; pass++) {
			BoardUtils.SortCorners(ref sorted, quad);
			for (int i = 0; i < 4; i++) {
				// Unflipped, the first sorted corner is the top-left. Flipped, the order shifts by
				// 2 and starts at the bottom-right.
				Assert.Equal(expected[(i + shift) % 4].x, sorted[i].x);
				Assert.Equal(expected[(i + shift) % 4].y, sorted[i].y);
			}
		}

		var corners = expected.Select(p => new OpenCVForUnity.Point()).ToList();
		// The four expected points inside 640×480 pass. Moving the top-left to (2, 50) makes the
		// same check fail.
		Assert.True(BoardUtils.VerifyQuadAndSortCorners(ref quad, ref corners, new Size(640, 480)));
		quad.fromArray(new[] { expected[2], new OpenCVForUnity.Point(2, 50), expected[3], expected[1] });
		Assert.False(BoardUtils.VerifyQuadAndSortCorners(ref quad, ref corners, new Size(640, 480)));
	}

	static string Curves(double redAtMin, double redAtMax)
	{
		// Every colour except red is flat at 160. Red runs from redAtMin at 2500 K to redAtMax at
		// 10000 K, and InvariantCulture keeps a decimal point in the numbers.
		string flat = "{\"cctVals\": [2500, 10000], \"channelVals\": [160, 160]}";
		return "{\"minCCT\": 2500, \"maxCCT\": 10000, \"red\": {\"cctVals\": [2500, 10000], \"channelVals\": ["
			+ redAtMin.ToString(CultureInfo.InvariantCulture) + ", " + redAtMax.ToString(CultureInfo.InvariantCulture) + "]}, "
			+ string.Join(", ", new[] { "orange", "yellow", "green", "blue", "purple", "pink", "white" }.Select(n => "\"" + n + "\": " + flat)) + "}";
	}

	[Fact]
	public void NotchesMergeWhileHuesStayApartAndColourTemperaturePicksTheHues()
	{
		// Two buffered frames, one for each temperature used below.
		CaptureController.FrameBufferLength = 2;
		// Every curve flat: the whole range merges into one notch, its middle.
		ColorClassifierData.SetServerDataFromJSON(Curves(100, 100));
		Assert.Equal(new float[] { 10f }, ColorClassifierData.NotchedCCTs);

		// Red climbs 60 degrees: notches stay narrow enough that no curve moves more than 1.25
		// degrees within one, so there are at least 60 / 1.25 of them.
		ColorClassifierData.SetServerDataFromJSON(Curves(100, 160));
		// At least 60 / 1.25 = 48 notches, and at most 96.
		Assert.InRange(ColorClassifierData.NotchedCCTs.Length, 48, 96);

		// The hues come from the notch nearest each frame's temperature (taken from minCCT).
		byte[][] hues = { new byte[8], new byte[8] };
		// Offsets 0 and 7500 mean 2500 K and 10000 K.
		ColorClassifierData.CalculateHuesFromTemp(hues, new float[] { 0, 7500 }, 0);
		// Hues are stored halved on OpenCV's 0–180 scale. Red's 100 gives about 50 at the cold end
		// and its 160 gives about 80 at the warm end; orange's flat 160 gives 80.
		Assert.InRange(hues[0][0], 50, 52);
		Assert.InRange(hues[1][0], 78, 80);
		Assert.Equal(80, hues[1][1]);
		// Each chosen notch lies within 800 K of its end of the range.
		Assert.InRange(ColorClassifierData.FinalCCTs[0], 2500, 3300);
		Assert.InRange(ColorClassifierData.FinalCCTs[1], 9200, 10000);
	}

	[Theory]
	[InlineData(128, 128, 128, 6300, 6700)]
	[InlineData(255, 180, 110, 2500, 3500)]
	[InlineData(190, 205, 255, 9000, 13000)]
	public void ColourTemperatureIsFoundFromTheBlueToRedRatio(double r, double g, double b, double low, double high)
	{
		Mat mat = new Mat(10, 10, CvType.CV_8UC3);
		mat.setTo(new Scalar(r, g, b));
		Mat mask = Mat.zeros(new Size(10, 10), CvType.CV_8UC1);
		// The top half is the sample colour inside the mask. The bottom half is blue outside the
		// mask and must not move the estimate.
		mask.submat(0, 5, 0, 10).setTo(new Scalar(255));
		mat.submat(5, 10, 0, 10).setTo(new Scalar(0, 0, 255));  // outside the mask
		Assert.InRange(new CorrelatedColorTemperature().Process(mat, mask), low, high);
	}

	[Fact]
	public void WhiteThresholdsAreLookedUpByColourTemperatureAndBoardBrightness()
	{
		ThresholdLUT lut = new ThresholdLUT();
		// Four temperature blocks of 256 brightnesses each. Entry i is block * 64 + brightness /
		// 4, so brightness 200 reads 50 and brightness 40 reads 10.
		lut.originalWhiteSatThresholds = new byte[4 * 256];
		for (int i = 0; i < lut.originalWhiteSatThresholds.Length; i++)
			lut.originalWhiteSatThresholds[i] = (byte)(i / 256 * 64 + i % 256 / 4);
		lut.InitServerThresholds();
		ColorClassifierData.FinalCCTs = new float[] { 1000, 6000, 12000 };
		OriginalBlankClassifier.GridBrighnessMap = new byte[13, 13][];
		// Cell [2, 3]'s board brightness for each of the three frames.
		OriginalBlankClassifier.GridBrighnessMap[2, 3] = new byte[] { 200, 200, 40 };
		Assert.Equal(50, lut.GetWhiteSatThreshold(0, 2, 3));       // below the data: first block
		Assert.Equal(64 + 50, lut.GetWhiteSatThreshold(1, 2, 3));  // (6000-2500)/7500*4 = 1.9: block 1
		Assert.Equal(192 + 10, lut.GetWhiteSatThreshold(2, 2, 3)); // above the data: last block

		// Five requested steps move the offset by one, so 114 becomes 115.
		Assert.True(lut.AdjustWhiteSatThresholds(5));               // one step at most
		Assert.Equal(65 + 50, lut.GetWhiteSatThreshold(1, 2, 3));
		// With every entry at 255, one more step still succeeds. The next would clamp everywhere
		// and is rolled back, leaving the offset at 2.
		lut.originalWhiteSatThresholds = Enumerable.Repeat((byte)255, 4 * 256).ToArray();
		Assert.True(lut.AdjustWhiteSatThresholds(1));
		Assert.False(lut.AdjustWhiteSatThresholds(1));              // clamped everywhere: rolled back
		Assert.Equal(2, lut.currentWhiteSatOffset);
	}
}
