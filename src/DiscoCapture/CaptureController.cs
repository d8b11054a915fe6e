using System;
using OpenCVForUnity;
using UnityEngine;

namespace DiscoCapture
{
	/// <summary>
	/// Conducts live capture. Start starts the camera; once its properties are cached the processors
	/// are made. Each camera frame, while shouldProcess, the board is found (Grid or Edge detection),
	/// warped with a pad around the grid, measured for colour temperature on its margin and copied
	/// into the next buffer slot of ColorClassifier. When a pass over the buffer completes, the
	/// blocks are classified by a vote over the buffered frames, kept, and uploaded where allowed.
	/// </summary>
	public class CaptureController : MonoBehaviour
	{
		public static CaptureController Instance;

		public static int PreviewWidth;
		public static int PreviewHeight;
		public static Size PreviewSize;
		public static Mat CameraMat;
		public static int FrameBufferLength = 4;

		public static Scalar ZeroScalar = new Scalar(0);
		public static Scalar Black = new Scalar(0, 0, 0);
		public static Scalar White = new Scalar(255, 255, 255);

		public delegate void HandleCaptureEvent(CaptureEvent captureEvent);
		public event HandleCaptureEvent OnCaptureEvent;

		public CLAHEProcessor claheProcessor;
		public CorrelatedColorTemperature cctProcessor;
		public bool shouldProcess = true;

		/// <summary>
		/// The blocks kept from the last classification, [col, row] with row 0 at the bottom.
		/// </summary>
		public BlockColor[,] capturedBlocks = new BlockColor[13, 13];
		public double lastCCT;

		private DeviceCameraController _camera;
		private GridPreProcessor _gridPreProcessor;
		private GridCenterMassProcessor _gridCenterMassProcessor;
		private PolygonHullProcessor _polygonHullProcessor;
		private EdgeProcessor _edgeProcessor;
		private CornerProcessor _cornerProcessor;
		private Mat _floodFill;
		private Mat _perspectiveCorrectedMat;
		private Mat _perspectiveSrc;
		private Mat _perspectiveDst;
		private Mat _boardMarginMask;
		private double[] _cornerArray = new double[8];
		private int _nextFrameIndex;
		private bool _processingFrame;

		private void Awake()
		{
			Instance = this;
			_camera = GetComponent<DeviceCameraController>();
			if (_camera != null)
				_camera.OnCachedCameraProperties += InitProcessors;
		}

		private void Start()
		{
			if (_camera != null)
				_camera.Initialize();
		}

		public void InitProcessors()
		{
			ProcessorEnvironment.GameBoard = new DiscoGameBoard();
			claheProcessor = new CLAHEProcessor();
			cctProcessor = new CorrelatedColorTemperature();
			_gridPreProcessor = new GridPreProcessor();
			_gridCenterMassProcessor = new GridCenterMassProcessor();
			_polygonHullProcessor = new PolygonHullProcessor();
			_edgeProcessor = new EdgeProcessor(new EdgeDetectionParams());
			_cornerProcessor = new CornerProcessor();
			// The fill alone, without the one-pixel frame floodFill sets in its mask.
			_floodFill = _gridCenterMassProcessor.resultMat.submat(1, PreviewHeight + 1, 1, PreviewWidth + 1);

			int side = PreviewHeight;
			ProcessorEnvironment.HsvMat = new Mat(side, side, CvType.CV_8UC3);
			_perspectiveCorrectedMat = new Mat(side, side, CvType.CV_8UC3);
			_perspectiveSrc = new Mat(4, 1, CvType.CV_32FC2);
			_perspectiveDst = new Mat(4, 1, CvType.CV_32FC2);
			_perspectiveDst.put(0, 0, new float[] { 0, 0, side, 0, side, side, 0, side });
			// Colour temperature is measured on a 40-pixel ring starting 5 pixels in, as DataAnalyzer does.
			_boardMarginMask = Mat.zeros(new Size(side, side), CvType.CV_8UC1);
			_boardMarginMask.submat(5, side - 5, 5, side - 5).setTo(new Scalar(255));
			_boardMarginMask.submat(45, side - 45, 45, side - 45).setTo(new Scalar(0));

			// The classifier views the HSV Mat made here, so it is set up again from the next frame.
			ColorClassifier.Initialized = false;
			_nextFrameIndex = 0;
			for (int col = 0; col < 13; col++)
				for (int row = 0; row < 13; row++)
					capturedBlocks[col, row] = BlockColor.Blank;
		}

		public void FillCameraMatrix()
		{
			// A flipped camera is turned back by BoardUtils.SortCorners, which turns the corners.
			DeviceCameraController.PreviewMatrix.copyTo(CameraMat);

			if (shouldProcess)
				ProcessFrame();
		}

		/// <summary>
		/// Finds the board in CameraMat: GridCorners and BoardCorners are set when it returns true.
		/// </summary>
		public bool FindCorners()
		{
			switch (ProcessorEnvironment.DetectionType) {
				case ProcessorEnvironment.Type.Grid:
					Mat edges = _gridPreProcessor.Process();
					_gridCenterMassProcessor.Process(edges);
					MatOfPoint2f polygon = _polygonHullProcessor.Process(_floodFill);
					if (polygon == null || !BoardUtils.VerifyQuadAndSortCorners(ref polygon, ref ProcessorEnvironment.GridCorners, PreviewSize))
						return false;
					break;
				case ProcessorEnvironment.Type.Edge:
					if (!_edgeProcessor.Process())
						return false;
					break;
			}
			_cornerProcessor.Process();
			return true;
		}

		/// <summary>
		/// The steps of DataAnalyzer.ProcessImage for the corners found in this frame.
		/// </summary>
		private void ProcessFrame()
		{
			if (!FindCorners())
				return;

			DiscoGameBoard board = ProcessorEnvironment.GameBoard;
			ProcessorEnvironment.GridCornersWithPad = BoardUtils.ExtendCorners(ProcessorEnvironment.BoardCorners,
				board.centerToGridCorner() + board.cubeGutter, board.centerToCorner());
			for (int i = 0; i < 4; i++) {
				_cornerArray[2 * i] = ProcessorEnvironment.GridCornersWithPad[i].x;
				_cornerArray[2 * i + 1] = ProcessorEnvironment.GridCornersWithPad[i].y;
			}
			_perspectiveSrc.put(0, 0, _cornerArray);
			using (Mat perspectiveTransform = Imgproc.getPerspectiveTransform(_perspectiveSrc, _perspectiveDst)) {
				Imgproc.warpPerspective(CameraMat, _perspectiveCorrectedMat, perspectiveTransform, _perspectiveCorrectedMat.size());
			}
			Imgproc.cvtColor(_perspectiveCorrectedMat, ProcessorEnvironment.HsvMat, Imgproc.COLOR_RGB2HSV);

			if (!ColorClassifier.Initialized)
				ColorClassifier.Initialize(ProcessorEnvironment.HsvMat, board, FrameBufferLength);

			double cct = cctProcessor.Process(_perspectiveCorrectedMat, _boardMarginMask);
			if (Double.IsInfinity(cct) || Double.IsNaN(cct))
				return;
			lastCCT = cct;

			int frameIndex = _nextFrameIndex;
			_nextFrameIndex = (_nextFrameIndex + 1) % FrameBufferLength;
			_processingFrame = true;
			ColorClassifier.CopyFrameToBuffer(frameIndex, (float)cct);
			_processingFrame = false;
		}

		public void DispatchEvent(CaptureEvent captureEvent)
		{
			if (OnCaptureEvent != null)
				OnCaptureEvent(captureEvent);

			// DataAnalyzer drives the classifier itself; only frames processed here are classified here.
			if (captureEvent == CaptureEvent.ProcessComplete && _processingFrame)
				StartClassification();
		}

		/// <summary>
		/// Classifies the buffered frames, keeps the changed blocks and uploads the capture where allowed.
		/// </summary>
		public void StartClassification()
		{
			ColorClassifier.SetCCTNotchOffset(0);
			ColorClassifier.ClassifyAllBlocks(true);

			S3Interface s3 = S3Interface.instance;
			if (s3 == null || !s3.CanUploadCapture() || S3Interface.Captures >= S3Interface.MaxCaptures)
				return;

			CapturedFrameMetaData metaData = new CapturedFrameMetaData();
			for (int i = 0; i < 4; i++) {
				metaData.cornerData[2 * i] = (float)ProcessorEnvironment.BoardCorners[i].x;
				metaData.cornerData[2 * i + 1] = (float)ProcessorEnvironment.BoardCorners[i].y;
			}
			metaData.SetBlockColors(ColorClassifier.BlockColors);
			metaData.deviceName = SystemInfo.deviceModel;

			Texture2D frame = new Texture2D(PreviewWidth, PreviewHeight, TextureFormat.RGB24, false);
			Utils.fastMatToTexture2D(CameraMat, frame);
			int unixTimestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
			StartCoroutine(s3.UploadCaptureScreen(unixTimestamp, frame.EncodeToJPG(), metaData));
		}

		public bool TryUpdateBlock(int col, int row, BlockColor blockColor)
		{
			if (capturedBlocks[col, row] == blockColor)
				return false;
			capturedBlocks[col, row] = blockColor;
			return true;
		}
	}
}
