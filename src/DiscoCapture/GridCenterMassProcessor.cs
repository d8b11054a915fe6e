/*
 * Flood-fills an edge image from the preview center and uses the filled pixel count to tune the
 * shared CLAHE processor's window. Above 20% of preview pixels the window shrinks, below 10% it
 * grows, and clip limits are re-adjusted on every call. The mask is reused across calls.
 */
using UnityEngine;
using OpenCVForUnity;

namespace DiscoCapture
{
    public class GridCenterMassProcessor
    {
        public Mat resultMat;
        private Point _edgesMatInvCenter;
        private int _floodPixelCount;
        private float
			_maxFloodPixels, _minFloodPixels;
        private float
			_floodPixelMaxPercentage = 0.2f, 
            _floodPixelMinPercentage = 0.1f;

        public GridCenterMassProcessor() {
            Init();
        }

        public void Init() {
            // OpenCV requires a floodFill mask to be 2 pixels wider and taller than the image.
            resultMat = new Mat(new Size(CaptureController.PreviewWidth + 2, CaptureController.PreviewHeight + 2), CvType.CV_8UC1);
            _edgesMatInvCenter = new Point((CaptureController.PreviewWidth) / 2, (CaptureController.PreviewHeight) / 2);
            // For 640x480, 307200 pixels give a maximum of 61440 and a minimum of 30720.
            _maxFloodPixels = Mathf.FloorToInt(CaptureController.PreviewWidth * CaptureController.PreviewHeight * _floodPixelMaxPercentage);
            _minFloodPixels = Mathf.FloorToInt(CaptureController.PreviewWidth * CaptureController.PreviewHeight * _floodPixelMinPercentage);
        }

        /// <summary>
        /// Flood fills edge mat from its center and adjusts the CLAHE window by the filled pixel count
        /// </summary>
        public Mat Process(Mat matToProcess) {
            // floodFill does not fill over non-zero mask pixels, so the previous call's mask would
            // block this fill.
            resultMat.setTo(CaptureController.ZeroScalar);
            // Paints the seed area black in the caller's matrix, so the fill starts from that
            // value.
            Imgproc.circle(
				matToProcess, 
				_edgesMatInvCenter, 
				1, 
				CaptureController.Black, 
				8
			);
            _floodPixelCount = Imgproc.floodFill(
				matToProcess, 
				resultMat,
				_edgesMatInvCenter, 
				CaptureController.White, 
				new OpenCVForUnity.Rect(), 
				Scalar.all(10), 
				Scalar.all(150), 
				130820
			);

            // Counts between the two limits, inclusive, leave the window unchanged.
            if (_floodPixelCount > _maxFloodPixels) {
                CaptureController.Instance.claheProcessor.DecrementWindow(); //only if we are gathering too much flood
            } else if (_floodPixelCount < _minFloodPixels) {
                CaptureController.Instance.claheProcessor.IncrementWindow(); //only if we are not gathering enough 
            }

            CaptureController.Instance.claheProcessor.AdjustDependentClipLimits();

            return resultMat;
        }
    }
}
