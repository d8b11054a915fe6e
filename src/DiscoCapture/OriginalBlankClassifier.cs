using OpenCVForUnity;
using UnityEngine;

namespace DiscoCapture
{
	/// <summary>
	/// Decides blank cells: a cell is blank when its own brightness falls below the blank threshold
	/// (ThresholdLUT.originalBlankValThresholds) of the board's brightness around it. That brightness
	/// is the mean V of the ring of gutter around each cell, kept per buffered frame.
	/// </summary>
	public static class OriginalBlankClassifier
	{
		/// <summary>
		/// [col, row][frameIndex], rows flipped as in ColorClassifier (row 0 is the bottom).
		/// </summary>
		public static byte[,][] GridBrighnessMap;

		private static Mat[,][] _RingSubmats;
		private static Mat _RingMask;
		private static double[] _Mean = new double[4];

		/// <summary>
		/// Each cell's square runs from origin (half a gutter before the first cube) one step per
		/// cell, cube plus gutter wide: the cube with half a gutter around it. The mask keeps the
		/// half gutter only.
		/// </summary>
		public static void InitSubmatBuffers(Mat[] bufferedMats, Point origin, float step, float cubePixels, float gutterPixels)
		{
			int frameCount = bufferedMats.Length;
			int size = Mathf.FloorToInt(cubePixels + gutterPixels);
			int inset = Mathf.FloorToInt(gutterPixels * 0.5f);
			_RingMask = new Mat(size, size, CvType.CV_8UC1);
			_RingMask.setTo(new Scalar(255));
			_RingMask.submat(inset, size - inset, inset, size - inset).setTo(new Scalar(0));

			_RingSubmats = new Mat[13, 13][];
			GridBrighnessMap = new byte[13, 13][];
			for (int col = 0; col < 13; col++) {
				for (int row = 0; row < 13; row++) {
					OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(
						(int)origin.x + Mathf.FloorToInt(step * col),
						(int)origin.y + Mathf.FloorToInt(step * row), size, size);
					Mat[] frameRings = new Mat[frameCount];
					for (int frame = 0; frame < frameCount; frame++) {
						frameRings[frame] = bufferedMats[frame].submat(rect);
					}
					_RingSubmats[col, 12 - row] = frameRings;
					GridBrighnessMap[col, 12 - row] = new byte[frameCount];
				}
			}
		}

		public static void CopyGridBrightnessMapToBuffer(int frameIndex)
		{
			for (int col = 0; col < 13; col++) {
				for (int row = 0; row < 13; row++) {
					Core.meanNonAlloc(_RingSubmats[col, row][frameIndex], _RingMask, _Mean);
					GridBrighnessMap[col, row][frameIndex] = (byte)_Mean[2];
				}
			}
		}

		public static bool ClassifyBlankAtLocation(int col, int row, int frameIndex, byte avgVal)
		{
			return avgVal < ColorClassifierData.Thresholds.originalBlankValThresholds[GridBrighnessMap[col, row][frameIndex]];
		}
	}
}
