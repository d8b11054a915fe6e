// Stand-in for OpenCV for Unity's Imgproc, handing on to the system's OpenCV 4.6 (native/opencvstub.cpp).
// Outputs are first given the size and type OpenCV gives them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenCVForUnity
{
	public static class Imgproc
	{
		/// <summary>
		/// Only these of OpenCV's flag and code constants are defined in this stub; each has the
		/// value OpenCV itself gives it.
		/// </summary>
		public const int MORPH_RECT = 0, MORPH_OPEN = 2;
		public const int RETR_EXTERNAL = 0, CHAIN_APPROX_TC89_KCOS = 4;
		public const int THRESH_BINARY_INV = 1, ADAPTIVE_THRESH_MEAN_C = 0;
		public const int COLOR_BGR2GRAY = 6, COLOR_RGB2GRAY = 7, COLOR_RGB2HSV = 41, COLOR_HSV2RGB = 55;

		// The output keeps src's depth: one channel for the gray codes, else three.
		public static void cvtColor(Mat src, Mat dst, int code)
		{
			// A code that gives four channels in OpenCV, such as one into RGBA, still gets a
			// three-channel output made here, unlike OpenCV, which sizes the output by the code.
			int cn = code == COLOR_BGR2GRAY || code == COLOR_RGB2GRAY ? 1 : 3;
			Native.ok(Native.cvs_cvtColor(Native.h(src), Native.o(dst, src.rows(), src.cols(), (src.type() & 7) | (cn - 1) << 3), code));
		}

		public static void GaussianBlur(Mat src, Mat dst, Size ksize, double sigmaX, double sigmaY, int borderType)
		{
			Native.ok(Native.cvs_GaussianBlur(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type()), (int)ksize.width, (int)ksize.height, sigmaX, sigmaY, borderType));
		}

		public static void Sobel(Mat src, Mat dst, int ddepth, int dx, int dy, int ksize, double scale, double delta, int borderType)
		{
			int type = ddepth < 0 ? src.type() : (src.type() & ~7) | ddepth;
			Native.ok(Native.cvs_Sobel(Native.h(src), Native.o(dst, src.rows(), src.cols(), type), ddepth, dx, dy, ksize, scale, delta, borderType));
		}

		public static double threshold(Mat src, Mat dst, double thresh, double maxval, int type)
		{
			double r;
			Native.ok(Native.cvs_threshold(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type()), thresh, maxval, type, out r));
			return r;
		}

		public static void adaptiveThreshold(Mat src, Mat dst, double maxValue, int adaptiveMethod, int thresholdType, int blockSize, double C)
		{
			Native.ok(Native.cvs_adaptiveThreshold(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type()), maxValue, adaptiveMethod, thresholdType, blockSize, C));
		}

		public static void medianBlur(Mat src, Mat dst, int ksize)
		{
			Native.ok(Native.cvs_medianBlur(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type()), ksize));
		}

		public static void morphologyEx(Mat src, Mat dst, int op, Mat kernel)
		{
			Native.ok(Native.cvs_morphologyEx(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type()), op, Native.h(kernel)));
		}

		public static Mat getStructuringElement(int shape, Size ksize) { return getStructuringElement(shape, ksize, new Point(-1, -1)); }

		public static Mat getStructuringElement(int shape, Size ksize, Point anchor)
		{
			Mat m = new Mat(ksize, CvType.CV_8UC1);
			Native.ok(Native.cvs_getStructuringElement(shape, (int)ksize.width, (int)ksize.height, (int)anchor.x, (int)anchor.y, Native.h(m)));
			return m;
		}

		// A 3x3 CV_64F matrix.
		public static Mat getPerspectiveTransform(Mat src, Mat dst)
		{
			Mat m = new Mat(3, 3, CvType.CV_64FC1);
			Native.ok(Native.cvs_getPerspectiveTransform(Native.h(src), Native.h(dst), Native.h(m)));
			return m;
		}

		public static void warpPerspective(Mat src, Mat dst, Mat M, Size dsize)
		{
			Native.ok(Native.cvs_warpPerspective(Native.h(src), Native.o(dst, (int)dsize.height, (int)dsize.width, src.type()), Native.h(M)));
		}

		public static void resize(Mat src, Mat dst, Size dsize)
		{
			Native.ok(Native.cvs_resize(Native.h(src), Native.o(dst, (int)dsize.height, (int)dsize.width, src.type())));
		}

		// Each contour becomes an Nx1 CV_32SC2 MatOfPoint; the hierarchy is not filled.
		public static void findContours(Mat image, List<MatOfPoint> contours, Mat hierarchy, int mode, int method)
		{
			contours.Clear();
			Native.ok(Native.cvs_findContours(Native.h(image), mode, method, (n, xy) => {
				MatOfPoint c = new MatOfPoint();
				c.create(n, 1, CvType.CV_32SC2);
				Marshal.Copy(xy, c.buf, 0, n * 8);
				contours.Add(c);
			}));
		}

		public static double contourArea(Mat contour)
		{
			double r;
			Native.ok(Native.cvs_contourArea(Native.h(contour), out r));
			return r;
		}

		// The hull as indices into points.
		public static void convexHull(MatOfPoint points, MatOfInt hull)
		{
			int[] idx = new int[points.rows()];
			int n;
			Native.ok(Native.cvs_convexHull(Native.h(points), idx, out n));
			hull.create(n, 1, CvType.CV_32SC1);
			Buffer.BlockCopy(idx, 0, hull.buf, 0, n * 4);
		}

		public static void approxPolyDP(MatOfPoint2f curve, MatOfPoint2f approxCurve, double epsilon, bool closed)
		{
			float[] xy = new float[curve.rows() * 2];
			int n;
			Native.ok(Native.cvs_approxPolyDP(Native.h(curve), xy, out n, epsilon, closed ? 1 : 0));
			approxCurve.create(n, 1, CvType.CV_32FC2);
			Buffer.BlockCopy(xy, 0, approxCurve.buf, 0, n * 8);
		}

		public static void circle(Mat img, Point center, int radius, Scalar color, int thickness)
		{
			Native.ok(Native.cvs_circle(Native.h(img), (int)center.x, (int)center.y, radius, color.val, thickness));
		}

		// Fills image (and mask, (W+2)x(H+2) CV_8UC1) from seedPoint; rect gets the filled bounds.
		public static int floodFill(Mat image, Mat mask, Point seedPoint, Scalar newVal, Rect rect, Scalar loDiff, Scalar upDiff, int flags)
		{
			int[] r = new int[4];
			int n;
			Native.ok(Native.cvs_floodFill(Native.h(image), Native.h(mask), (int)seedPoint.x, (int)seedPoint.y, newVal.val, r, loDiff.val, upDiff.val, flags, out n));
			rect.x = r[0]; rect.y = r[1]; rect.width = r[2]; rect.height = r[3];
			return n;
		}

		public static CLAHE createCLAHE(double clipLimit, Size tileGridSize) { return new CLAHE(clipLimit, tileGridSize); }
	}
}
