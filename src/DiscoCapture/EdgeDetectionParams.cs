namespace DiscoCapture
{
	/// <summary>
	/// EdgeProcessor's settings. The defaults find the outer edge of a board that fills a good part
	/// of a 640x480 preview: kernel and block sizes odd and above 1, areas in pixels.
	/// </summary>
	public class EdgeDetectionParams
	{
		public int pre_medianBlur_kSize = 5;
		public int pre_adaptiveThresh_blockSize = 15;
		public double pre_adaptiveThresh_offset = 7;
		public double minPolyArea = 40000;
		public double maxPolyArea = 300000;
		public double polyApproxTolerance = 20;
	}
}
