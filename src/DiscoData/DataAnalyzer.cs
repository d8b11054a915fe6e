/*
 * Checks an on-disk set of board captures against the block colors saved with them. After a
 * five-second wait, Start hooks up the buttons and fetches the capture URLs, keeping those whose
 * JSON partner is also listed. An analysis run groups the files in the local save folder by base
 * name, then handles one capture per frame. Each capture is loaded as metadata plus an image into
 * CaptureController.CameraMat. It is then warped to a 480×480 square, converted to HSV, measured
 * for colour temperature (CCT) through a ring-shaped mask, classified and compared, with the error
 * totals summed. In record mode, per-pixel samples gather in the static ColorCurveData list, which
 * is then plotted and written out as JSON. The work shares static state held in CaptureController,
 * ProcessorEnvironment and ColorClassifier.
 */
namespace DiscoData
{
	using DiscoCapture;
	using OpenCVForUnity;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using UnityEngine;
	using UnityEngine.UI;

    public class CaptureData
    {
		public int numBlankAsBlocks;
		public int numBlocksAsBlank;
		public int numWhiteAsColor;
		public int numColorAsWhite;
		public int numColorsMisclassified;
		public double percentError;

		public override string ToString () {
			return String.Format("NumBlankAsBlocks: {0}\nNumBlocksAsBlank: {1}\n<color=white><b>NumWhiteAsColor: {2}</b></color>\n<color=white><b>NumColorAsWhite: {3}</b></color>\nNumColorsMislassified: {4}\n<color=red>Percent Error: {5:0.00}</color>",
				numBlankAsBlocks, numBlocksAsBlank, numWhiteAsColor, numColorAsWhite, numColorsMisclassified, percentError);
		}
    }
	
	public class DataAnalyzer : MonoBehaviour
	{
		public struct DataTotals {
			public int totalBlankAsBlocks;
			public int totalBlocksAsBlank;
			public DataTotals(int blocksAsBlank, int blanksAsBlocks) { totalBlocksAsBlank = blocksAsBlank; totalBlankAsBlocks = blanksAsBlocks; }
		}

		/// <summary>
		/// Static and shared: each analysis run clears it, and it is filled only when the run
		/// records data.
		/// </summary>
		public static List<FinalPixelData> ColorCurveData = new List<FinalPixelData>(2048);

		public Button uiButtonDownloadAll;
		public Button uiButtonAnalyzeAll;
		public Button uiButtonAnalyzeAndRecord;

		public S3DownloadInterstitial downloadInterstitial;
        public CaptureImageLoader imageLoader;

        public Text statusText;

		/// <summary>
		/// Keys are full paths cut at the file name's first dot, so each key stands for one capture
		/// rather than one file.
		/// </summary>
		private HashSet<string> fileLookup = new HashSet<string>();
        private Coroutine _analyzerRoutine;
        private string _directoryPath;

        public PixelDataVisualizer visualizer;

		public string[] URLs { get; private set; }
        

		double totalPercentages;
        int totalImages;
        int totalBlankAsBlocks;
        int totalBlocksAsBlank;

        double maxCCT;
        double minCCT;
        private static Mat _BoardMarginMask;
        private Mat _perspectiveCorrectedMat;
        private Mat _perspectiveSrc;
        private Mat _perspectiveDst;
        private double[] _sortedCornerArray = new double[8];
        private Size _perspectiveCorrectedSize = new Size(480, 480);
        private int _perspCorrectedHeight = 480;
        private int _perspCorrectedWidth = 480;

        public AnimationCurve curve;

		Dictionary<int, DataTotals> blankData = new Dictionary<int, DataTotals>();

		/// <summary>
		/// Button listeners and Initialize run only after the wait, so no analysis can start before
		/// the capture processors and classifier are set up.
		/// </summary>
		IEnumerator Start () {
			//wait for OpenCV initialization
			yield return new WaitForSeconds (5f);
			uiButtonDownloadAll.onClick.AddListener (ShowDownloadInterstitial);
			uiButtonAnalyzeAll.onClick.AddListener (AnalyzeAll);
			uiButtonAnalyzeAndRecord.onClick.AddListener (AnalyzeAllAndRecord);
			Initialize ();
		}

		void Initialize() {
			GetAllUrls ();
            downloadInterstitial.Init(this, imageLoader);
            InitializeCapture();
		}

		public void ShowDownloadInterstitial() {
			downloadInterstitial.gameObject.SetActive (true);
		}

		/// <summary>
		/// Keeps only URLs ending in "lete", which matches ".jpg.complete". A URL survives only
		/// when its ".json" twin is also listed, so "x.jpg.complete" is kept only if "x.json" is
		/// present. The download button is shown only once URLs has been filled.
		/// </summary>
		private void GetAllUrls() {
			StartCoroutine(S3Interface.instance.GetAllCaptureImages ( delegate(List<string> responseURLs){

				List<string> filteredURLs = new List<string> (64);
				for (int i = 0; i < responseURLs.Count; i++) {
					string lastFour = responseURLs [i].Substring (responseURLs[i].Length - 4, 4);
					if (lastFour == "lete") {
						string url = responseURLs [i];
						string jsonFile = url.Replace (".jpg.complete", ".json");
						if (responseURLs.Contains (jsonFile)) {
							filteredURLs.Add (url);
						}
					}
				}
				URLs = filteredURLs.ToArray ();
				uiButtonDownloadAll.gameObject.SetActive (true);
			} ));
		}

		public void SetStatusText(string text) {
			statusText.text = text;
		}

        public void AnalyzeAll()
        {
            // The folder is Application.dataPath followed by SavePath without its last character.
            // If that folder is missing, the click does nothing.
            _directoryPath = Application.dataPath + CaptureImageLoader.SavePath.Substring(0, CaptureImageLoader.SavePath.Length - 1);

            if (!Directory.Exists(_directoryPath)) return;
            
            // A second click stops the run still going, which shares the same totals and lists.
            if (_analyzerRoutine != null) StopCoroutine(_analyzerRoutine);
            var fileNameList = Directory.GetFiles(_directoryPath);
            PopulateFileDictionary(fileNameList);

            _analyzerRoutine = StartCoroutine(AnalyzeAllDistributed(false));
        }

		public void AnalyzeAllAndRecord() {
            _directoryPath = Application.dataPath + CaptureImageLoader.SavePath.Substring(0, CaptureImageLoader.SavePath.Length - 1);
            if (!Directory.Exists(_directoryPath)) return;
            
            if (_analyzerRoutine != null) StopCoroutine(_analyzerRoutine);
            var fileNameList = Directory.GetFiles(_directoryPath);
            PopulateFileDictionary(fileNameList);

            _analyzerRoutine = StartCoroutine(AnalyzeAllDistributed(true));
        }

        List<string> skippedFiles = new List<string>(16);


        /// <summary>
        /// The destination corners run (0,0), (480,0), (480,480), (0,480). WarpFromCurrentCorners
        /// must therefore supply the source corners in that same order, or the warped board comes
        /// out mirrored or twisted.
        /// </summary>
        private void InitPerspectiveCorrection()
        {
            _perspectiveCorrectedMat = new Mat(new Size(_perspCorrectedHeight, _perspCorrectedHeight), CvType.CV_8UC3);
            InitBoardMarginMask();
            _perspectiveSrc = new Mat(4, 1, CvType.CV_32FC2);
            _perspectiveDst = new Mat(4, 1, CvType.CV_32FC2);
            var cornerArr = new float[] {0, 0, _perspCorrectedHeight, 0, _perspCorrectedHeight, _perspCorrectedHeight, 0, _perspCorrectedHeight};
            _perspectiveDst.put(0, 0, cornerArr);
        }

        /// <summary>
        /// Builds a single-channel mask where only a square ring is 255. The outer 5 pixels are
        /// cleared, and so is everything 45 or more pixels in from the edge. For example, row 10,
        /// column 200 is 255, while rows 2 and 200 at that column are 0. The CCT processor receives
        /// this mask, so colour temperature is read only from the band around the board's edge.
        /// </summary>
        private void InitBoardMarginMask()
        {
            _BoardMarginMask = Mat.zeros(new Size(_perspCorrectedHeight, _perspCorrectedHeight), 0);
            var borderWidth = 5;
            var width = _BoardMarginMask.width();
            var height = _BoardMarginMask.height();
            var innerSubmat = _BoardMarginMask.submat(borderWidth, height - borderWidth, borderWidth, width - borderWidth);
            innerSubmat.setTo(new Scalar(255));
            var centerOffset = 40 + borderWidth;
            var centerSubmat = _BoardMarginMask.submat(centerOffset, height - centerOffset, centerOffset, width - centerOffset);
            centerSubmat.setTo(new Scalar(0));
        }

        /// <summary>
        /// Flattens the four padded grid corners into x,y pairs to match the 4×1 two-channel layout
        /// of _perspectiveSrc. The transform built each call is disposed by the using block, while
        /// the warped output reuses one persistent Mat.
        /// </summary>
        private void WarpFromCurrentCorners()
        {
            var index = 0;
                        
            for (int i = 0; i < 8; i += 2, index++)
            {
                _sortedCornerArray[i] = ProcessorEnvironment.GridCornersWithPad[index].x;
                _sortedCornerArray[i + 1] = ProcessorEnvironment.GridCornersWithPad[index].y;
            }

            _perspectiveSrc.put(0, 0, _sortedCornerArray);

            using (Mat perspectiveTransform = Imgproc.getPerspectiveTransform(_perspectiveSrc, _perspectiveDst))
            {
                Imgproc.warpPerspective(CaptureController.CameraMat, _perspectiveCorrectedMat, perspectiveTransform, _perspectiveCorrectedSize);
            }
        }

		/// <summary>
		/// Runs a full analysis for each blank offset factor from -10 to 9 and stores the blank
		/// error totals for each one. It then looks for the offset with the fewest blank-as-block
		/// plus block-as-blank errors. The dictionary is cleared first so a rerun does not throw on
		/// duplicate keys in Add. The strict less-than keeps the earlier offset on a tie, and if
		/// every sum is 10000 or more, bestOffset stays 0.
		/// </summary>
		IEnumerator FindBestBlankOffsetFactor() {

			blankData.Clear ();
			for (int i = -10; i < 10; i++) {
				//set the blank offset
				ColorClassifierData.Thresholds.InitBlankWithNewOffsetFactor (i);
				yield return StartCoroutine (AnalyzeAllDistributed (false));
				blankData.Add (i, new DataTotals(totalBlocksAsBlank, totalBlankAsBlocks));
			}

			int bestOffset = 0;
			int minCount = 10000;
			foreach (var data in blankData) {
				var offset = data.Key;
				var totals = data.Value;
				int count = totals.totalBlankAsBlocks + totals.totalBlocksAsBlank;
				if (count < minCount) {
					minCount = count;
					bestOffset = offset;
				}
			}
            _analyzerRoutine = null;
		}

        /// <summary>
        /// Resets every total and both CCT bounds before each run, since repeated or nested runs
        /// share these fields. Yielding WaitForEndOfFrame after each image spreads the work over
        /// frames, one capture per frame.
        /// </summary>
        private IEnumerator AnalyzeAllDistributed(bool recordData)
        {
            ColorCurveData.Clear();
            SetStatusText("Analyzing all images on disk...");
            maxCCT = Double.NegativeInfinity;
            minCCT = Double.PositiveInfinity;
            totalPercentages = 0;
            totalImages = 0;
            totalBlankAsBlocks = 0;
            totalBlocksAsBlank = 0;
            skippedFiles.Clear();

            foreach (var fileName in fileLookup)
            {
                AnalyzeImage(fileName, recordData);
                yield return new WaitForEndOfFrame();
            }

            SetStatusText("Analysis complete. Skipped frames: " + skippedFiles.Count);
            // Plotting and export happen only in record mode, after every file has been processed.
            if (recordData)
            {
                Visualize();
                ExportJSON();
            }
        }

        /// <summary>
        /// Finds the CCT range of all collected samples so the visualizer can spread them across
        /// its full texture width. Only white-block samples are plotted.
        /// </summary>
        private void Visualize()
        {
            var min = 100000000d;
            var max = -100000000d;
            foreach (var data in ColorCurveData)
            {
                var cct = data.cct;
                if (cct < min) min = cct;
                if (cct > max) max = cct;
            }

            var colorTempSpan = max - min;
            visualizer.PlotData(ColorCurveData, BlockColor.White, min, colorTempSpan);
        }

        /// <summary>
        /// The list is wrapped in a serializable class because JsonUtility cannot serialize a bare
        /// list at top level. Each export overwrites the same file under the data path.
        /// </summary>
        private void ExportJSON()
        {
            var data = new FinalPixelDataCollection(ColorCurveData);
            var json = JsonUtility.ToJson(data);
            File.WriteAllText(Application.dataPath + "/AllTheCaptureJSON.json", json);
        }

        /// <summary>
        /// Sets up the capture globals so saved images can be analysed without a live camera.
        /// CameraMat is the fixed 640×480 buffer each JPEG is loaded into, a buffer length of 1
        /// treats each image alone, and the corner list is refilled for every capture.
        /// </summary>
        void InitializeCapture()
        {
            CaptureController.PreviewWidth = 640;
            CaptureController.PreviewHeight = 480;
            CaptureController.PreviewSize = new Size(CaptureController.PreviewWidth, CaptureController.PreviewHeight);
            CaptureController.CameraMat = new Mat(CaptureController.PreviewSize, CvType.CV_8UC3);
            CaptureController.FrameBufferLength = 1;
            ProcessorEnvironment.BoardCorners = new List<OpenCVForUnity.Point>(4);
            CaptureController.Instance.InitProcessors();
            InitPerspectiveCorrection();
            ColorClassifierData.Initialize();
        }
		
		/// <summary>
		/// A capture is dropped before processing when its metadata has no block colour data, when
		/// its image fails to load, or when its first corner x is about 320.
		/// </summary>
		void AnalyzeImage (string filePath, bool recordData) {
			CapturedFrameMetaData metaData = new CapturedFrameMetaData ();
            metaData.LoadFromDisk(filePath + ".json");

			if (!metaData.hasBlockColorData) return;

            if (!imageLoader.LoadImageFromDiskIntoMat(filePath + ".jpg", CaptureController.CameraMat)) return;

            if (Mathf.Approximately(metaData.cornerData[0], 320)) return;

			metaData.imageName = filePath;
			ProcessImage (metaData, recordData);
			// ProcessImage adds the path to skippedFiles when its CCT is infinite or NaN. This
			// return stops the comparison from using the classification left over from the
			// previous image.
			if (skippedFiles.Contains(filePath)) return;

			CaptureData captureData = null;
			// Totals grow only for captures whose comparison returns true.
			if (metaData.CompareBlockColors (ColorClassifier.BlockColors, out captureData)) {
				totalImages++;
				totalPercentages += captureData.percentError;
				totalBlankAsBlocks += captureData.numBlankAsBlocks;
				totalBlocksAsBlank += captureData.numBlocksAsBlank;
                if (captureData.percentError > 20)
                {
                    StringBuilder sb = new StringBuilder(200);
                    for (int y = 12; y >= 0; --y)
                    {
                        for (int x = 0; x < 13; ++x)
                        {
                            sb.Append((int)ColorClassifier.BlockColors[x, y] + ", ");
                        }
                        sb.Append('\n');
                    }
                }
            }
		}

        /// <summary>
        /// cornerData is read as four x,y pairs in order, giving BoardCorners. These are pushed
        /// outward by the padded distances to get GridCornersWithPad, which the warp uses. The
        /// classifier is set up lazily from the first HSV frame. Each frame's CCT goes into buffer
        /// slot 0 before all blocks are classified, and samples are recorded only when recordData
        /// is true.
        /// </summary>
        void ProcessImage(CapturedFrameMetaData metaData, bool recordData)
        {
            ProcessorEnvironment.BoardCorners.Clear();
            for (int i = 0; i < 4; ++i)
                ProcessorEnvironment.BoardCorners.Add(new OpenCVForUnity.Point(metaData.cornerData[2 * i], metaData.cornerData[2 * i + 1]));

            ProcessorEnvironment.GridCornersWithPad = BoardUtils.ExtendCorners(
                ProcessorEnvironment.BoardCorners, 
                ProcessorEnvironment.GameBoard.centerToGridCorner() + 6.5f,
                ProcessorEnvironment.GameBoard.centerToCorner());

            WarpFromCurrentCorners();

            Imgproc.cvtColor(_perspectiveCorrectedMat, ProcessorEnvironment.HsvMat, Imgproc.COLOR_RGB2HSV);

            if (!ColorClassifier.Initialized)
                ColorClassifier.Initialize(ProcessorEnvironment.HsvMat, ProcessorEnvironment.GameBoard, CaptureController.FrameBufferLength);
            
            var calculatedCCT = CaptureController.Instance.cctProcessor.Process(_perspectiveCorrectedMat, _BoardMarginMask);
            if (Double.IsInfinity(calculatedCCT) || Double.IsNaN(calculatedCCT))
            {
                skippedFiles.Add(metaData.imageName);
                return;
            }
            if (calculatedCCT < minCCT) minCCT = calculatedCCT;
            if (calculatedCCT > maxCCT) maxCCT = calculatedCCT;

            ColorClassifier.CopyFrameToBuffer(0, (float)calculatedCCT);
            ColorClassifier.SetCCTNotchOffset(0);
            ColorClassifier.ClassifyAllBlocks(true);
            if (recordData) ColorClassifier.RecordAllRoiData(metaData, ColorCurveData, calculatedCCT, 0);
        }

        private void PopulateFileDictionary(string[] files)
        {
            fileLookup.Clear();
            for (int i = 0; i < files.Length; ++i)
            {
                var path = files[i];
                // Cuts the file name at its first dot, so the .jpg and .json of one capture share
                // one key.
                var name = Path.GetFileName(path);
                // For example, "/dir/abc.jpg", "/dir/abc.json" and "/dir/abc.jpg.complete" all
                // become "/dir/abc", and the HashSet keeps just one entry. A name with an inner
                // dot such as "a.b.jpg" collapses to "/dir/a".
                var stripDot = path.Substring(0, path.Length - name.Length) + name.Split('.')[0];
                fileLookup.Add(stripDot);
            }
        }   
    }
}
