// Stand-in for OpenCV for Unity's CLAHE, handing on to the system's OpenCV 4.6: each apply runs cv::CLAHE with the current clip limit and tile grid.
namespace OpenCVForUnity
{
	public class CLAHE
	{
		double clipLimit;
		Size tileGridSize;

		internal CLAHE(double clipLimit, Size tileGridSize)
		{
			this.clipLimit = clipLimit;
			this.tileGridSize = tileGridSize;
		}

		public void setClipLimit(double clipLimit) { this.clipLimit = clipLimit; }

		public void apply(Mat src, Mat dst)
		{
			Native.ok(Native.cvs_clahe(Native.h(src), Native.o(dst, src.rows(), src.cols(), src.type()), clipLimit, (int)tileGridSize.width, (int)tileGridSize.height));
		}
	}
}
