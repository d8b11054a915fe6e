// Stand-in for OpenCV for Unity's MatOfPoint, handing on to the system's OpenCV 4.6: a contour, an Nx1 CV_32SC2 Mat.
namespace OpenCVForUnity
{
	public class MatOfPoint : Mat
	{
		public MatOfPoint() { }
	}
}
