// Stand-in for OpenCV for Unity's Scalar, handing on to the system's OpenCV 4.6.
namespace OpenCVForUnity
{
	public class Scalar
	{
		public double[] val = new double[4];

		public Scalar(double v0) { val[0] = v0; }

		public Scalar(double v0, double v1, double v2)
		{
			val[0] = v0;
			val[1] = v1;
			val[2] = v2;
		}

		public static Scalar all(double v)
		{
			Scalar s = new Scalar(v);
			s.val[1] = s.val[2] = s.val[3] = v;
			return s;
		}
	}
}
