// Stand-in for OpenCV for Unity's Core, handing on to the system's OpenCV 4.6 (native/opencvstub.cpp).
// Outputs are first given the size and type OpenCV gives them.
using System.Collections.Generic;

namespace OpenCVForUnity
{
	public static class Core
	{
		public const int BORDER_DEFAULT = 4;

		public static void addWeighted(Mat src1, double alpha, Mat src2, double beta, double gamma, Mat dst)
		{
			Native.ok(Native.cvs_addWeighted(Native.h(src1), alpha, Native.h(src2), beta, gamma, Native.o(dst, src1.rows(), src1.cols(), src1.type())));
		}

		public static void convertScaleAbs(Mat src, Mat dst)
		{
			Native.ok(Native.cvs_convertScaleAbs(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type() & ~7)));
		}

		public static void divide(Mat src1, Scalar src2, Mat dst)
		{
			Native.ok(Native.cvs_divide(Native.h(src1), src2.val, Native.o(dst, src1.rows(), src1.cols(), src1.type())));
		}

		public static void merge(List<Mat> mv, Mat dst)
		{
			H[] h = new H[mv.Count];
			int cn = 0;
			for (int i = 0; i < h.Length; i++) {
				h[i] = Native.h(mv[i]);
				cn += mv[i].channels();
			}
			Native.ok(Native.cvs_merge(h, h.Length, Native.o(dst, mv[0].rows(), mv[0].cols(), (mv[0].type() & 7) | (cn - 1) << 3)));
		}

		// As OpenCV for Unity does, the list is refilled with one new Mat per channel.
		public static void split(Mat m, List<Mat> mv)
		{
			mv.Clear();
			H[] h = new H[m.channels()];
			H s = Native.h(m);
			for (int i = 0; i < h.Length; i++) {
				mv.Add(new Mat(m.rows(), m.cols(), m.type() & 7));
				h[i] = Native.h(mv[i]);
			}
			Native.ok(Native.cvs_split(s, h, h.Length));
		}

		public static void perspectiveTransform(Mat src, Mat dst, Mat m)
		{
			Native.ok(Native.cvs_perspectiveTransform(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type()), Native.h(m)));
		}

		// cv::mean written into the caller's double[4].
		public static void meanNonAlloc(Mat src, double[] result) { meanNonAlloc(src, new Mat(), result); }

		public static void meanNonAlloc(Mat src, Mat mask, double[] result)
		{
			Native.ok(Native.cvs_mean(Native.h(src), Native.h(mask), result));
		}
	}
}
