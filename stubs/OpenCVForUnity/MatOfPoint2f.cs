// Stand-in for OpenCV for Unity's MatOfPoint2f, handing on to the system's OpenCV 4.6: an Nx1 CV_32FC2 Mat.
namespace OpenCVForUnity
{
	public class MatOfPoint2f : Mat
	{
		public MatOfPoint2f() { }

		public void fromArray(Point[] a)
		{
			create(a.Length, 1, CvType.CV_32FC2);
			float[] xy = new float[a.Length * 2];
			for (int i = 0; i < a.Length; i++) {
				xy[2 * i] = (float)a[i].x;
				xy[2 * i + 1] = (float)a[i].y;
			}
			put(0, 0, xy);
		}
	}
}
