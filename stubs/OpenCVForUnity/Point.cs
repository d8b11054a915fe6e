// Stand-in for OpenCV for Unity's Point, handing on to the system's OpenCV 4.6.
namespace OpenCVForUnity
{
	public class Point
	{
		public double x, y;

		public Point() { }

		public Point(double x, double y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
