// Stand-in for OpenCV for Unity's MatOfInt, handing on to the system's OpenCV 4.6: an Nx1 CV_32SC1 Mat.
namespace OpenCVForUnity
{
	public class MatOfInt : Mat
	{
		public MatOfInt() { }
	}
}
