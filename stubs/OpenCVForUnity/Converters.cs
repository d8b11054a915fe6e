// Stand-in for OpenCV for Unity's Converters, handing on to the system's OpenCV 4.6.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenCVForUnity
{
	public static class Converters
	{
		// An Nx1 two-channel Mat (int, float or double) into the list, which is refilled.
		public static void Mat_to_vector_Point(Mat m, List<Point> pts)
		{
			Mat d = new Mat();
			m.convertTo(d, CvType.CV_64F);
			double[] xy = new double[m.rows() * 2];
			d.copy(0, 0, MemoryMarshal.AsBytes(xy.AsSpan()), false);
			pts.Clear();
			for (int i = 0; i < xy.Length; i += 2)
				pts.Add(new Point(xy[i], xy[i + 1]));
		}
	}
}
