// Stand-in for OpenCV for Unity's Size, handing on to the system's OpenCV 4.6.
namespace OpenCVForUnity
{
	public class Size
	{
		public double width, height;

		public Size(double width, double height)
		{
			this.width = width;
			this.height = height;
		}
	}
}
