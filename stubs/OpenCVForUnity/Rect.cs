// Stand-in for OpenCV for Unity's Rect, handing on to the system's OpenCV 4.6.
namespace OpenCVForUnity
{
	public class Rect
	{
		public int x, y, width, height;

		public Rect() { }

		public Rect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Rect(Point p, Size s) : this((int)p.x, (int)p.y, (int)s.width, (int)s.height) { }
	}
}
