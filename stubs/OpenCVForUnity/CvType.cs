// Stand-in for OpenCV for Unity's CvType, handing on to the system's OpenCV 4.6's type codes (depth | (channels - 1) << 3).
namespace OpenCVForUnity
{
	public static class CvType
	{
		public const int CV_8UC1 = 0, CV_8UC3 = 16, CV_8UC4 = 24, CV_16S = 3, CV_32FC2 = 13, CV_64FC3 = 22;
		internal const int CV_32F = 5, CV_64F = 6, CV_32SC1 = 4, CV_32SC2 = 12, CV_64FC1 = 6;
	}
}
