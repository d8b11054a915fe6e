using OpenCVForUnity;
using UnityEngine;

namespace DiscoCapture
{
	/// <summary>
	/// Local contrast equalisation for the grid search. GridCenterMassProcessor widens or narrows the
	/// tile window by the size of its fill; the clip limit follows the window, from 1 at the
	/// smallest to 2 at the largest.
	/// </summary>
	public class CLAHEProcessor
	{
		public const int MinWindow = 4;
		public const int MaxWindow = 12;

		public int window = 8;
		public double clipLimit = 1.5;

		private CLAHE _clahe;
		private int _claheWindow;

		/// <summary>
		/// Applies CLAHE with the controller's current window and clip limit.
		/// </summary>
		public static void ApplyWindowClahe(Mat src, Mat dst)
		{
			CLAHEProcessor processor = CaptureController.Instance.claheProcessor;
			if (processor._clahe == null || processor._claheWindow != processor.window) {
				processor._clahe = Imgproc.createCLAHE(processor.clipLimit, new Size(processor.window, processor.window));
				processor._claheWindow = processor.window;
			}
			processor._clahe.setClipLimit(processor.clipLimit);
			processor._clahe.apply(src, dst);
		}

		public void IncrementWindow()
		{
			window = Mathf.Min(window + 1, MaxWindow);
		}

		public void DecrementWindow()
		{
			window = Mathf.Max(window - 1, MinWindow);
		}

		public void AdjustDependentClipLimits()
		{
			clipLimit = 1.0 + (window - MinWindow) / (double)(MaxWindow - MinWindow);
		}
	}
}
