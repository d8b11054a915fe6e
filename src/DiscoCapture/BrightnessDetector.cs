/*
 * Measures scene brightness as the mean of the HSV value channel. The constructor sizes a scratch
 * Mat from the preview and builds a shared ring-shaped mask. Process averages
 * ProcessorEnvironment.HsvMat over that ring, appends the V mean to the static Buffer and returns
 * it; doFirstPass does the same over the whole camera frame after converting it to HSV.
 */
using System.Collections.Generic;
using OpenCVForUnity;
using System;

namespace DiscoCapture
{
	public class BrightnessDetector
	{
        private Mat _firstPass;
		private double[] _avgHSV = new double[4];

        public static Mat Mask;
        private static int _ShortSide;
        private static int _LongSide;

        public static Mat[] _EdgeMats = new Mat[4];
        private static int _Inset = 10;            

        private double _avgH;
        private double _avgS;
        private double _avgV;

        public static List<double> Buffer = new List<double>(128);
        public static double CurrentBrightness;
        public static float AdjustmentInterval = 1;

        private static double _IdealBrightness = 90;
        private static double _IdealDeviation = 10;

        public BrightnessDetector()
        {
            _firstPass = new Mat(CaptureController.PreviewSize, CvType.CV_8UC3);

            // Mask is a square single-channel 8-bit image whose side is PreviewHeight - 1; it is
            // static, so each new instance replaces it. The two fills leave a 40-pixel-wide ring
            // of 255 starting 5 pixels in from each edge. For a side of 480, indices 5 to 474 are
            // set, then 45 to 434 are cleared.
            Mask = Mat.zeros(new Size(CaptureController.PreviewHeight - 1, CaptureController.PreviewHeight - 1), 0);
            int inset = 5;
            int w = Mask.width();
            int h = Mask.height();
            Mat insetMat = Mask.submat(inset, h - inset, inset, w - inset);
            insetMat.setTo(new Scalar(255d));

            int secondInset = 40 + inset;
            Mat insetMat2 = Mask.submat(secondInset, h - secondInset, secondInset, w - secondInset);
            insetMat2.setTo(new Scalar(0d));
        }

        private double doFirstPass()
        {
            CaptureController.CameraMat.copyTo(_firstPass);
            Imgproc.cvtColor(_firstPass, _firstPass, Imgproc.COLOR_RGB2HSV);

            Core.meanNonAlloc(_firstPass, _avgHSV);

            _avgH = _avgHSV[0];
            _avgS = _avgHSV[1];
            _avgV = _avgHSV[2];

            Buffer.Add(_avgV);

            return _avgV;
        }

		public double Process()
		{
            if (ProcessorEnvironment.HsvMat == null)
            {
                return 0;
            }
            if (Mask == null)
            {
                return 0;
            }
            // Returns 0, the same as a black frame, when the HSV frame is missing or its size
            // differs from the mask.
            if (ProcessorEnvironment.HsvMat.rows() != Mask.rows() ||
                ProcessorEnvironment.HsvMat.cols() != Mask.cols())
            {
                return 0;
            }

            Core.meanNonAlloc(ProcessorEnvironment.HsvMat, Mask, _avgHSV);

            _avgH = _avgHSV[0];
            _avgS = _avgHSV[1];
            _avgV = _avgHSV[2];

            Buffer.Add(_avgV);

            return _avgV;
		}
	}
}
