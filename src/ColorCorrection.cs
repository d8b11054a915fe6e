using OpenCVForUnity;

using System;

/// <summary>
/// Estimates the light colour from random samples of the image and divides it out.
/// </summary>
public class ColorCorrection
{
	private static double[] pixels;

	private static Mat source;

	private static System.Random randomNumberGenerator = new System.Random();

	public static int IlluminantTemperature;
	private static double[] currentPixel = new double[3];
	private static double[] max = new double[3];
	private static double p1 = 0.0;
	private static double p2 = 0.0;
	private static Scalar EstimatedIlluminantColor = new Scalar(0.0, 0.0, 0.0);

	static Scalar PerformIlluminationEstimation(Mat img, int n, int m)
	{
		// Convert the image to CV_64F precision
		if (ColorCorrection.source == null || ColorCorrection.source.total () != img.total ()) {
			ColorCorrection.source = new Mat (img.size (), CvType.CV_64FC3);
		}
		img.convertTo (ColorCorrection.source, CvType.CV_64FC3);
		if (ColorCorrection.pixels == null || ColorCorrection.pixels.Length != (int)img.total () * img.channels ()) {
			ColorCorrection.pixels = new double[(int)img.total () * img.channels ()];
		}
		Utils.copyFromMat<double> (ColorCorrection.source, ColorCorrection.pixels);

		// Get the image dimensions
		int height = ColorCorrection.source.rows ();
		int width = ColorCorrection.source.cols ();

		// Perform illumination estimation m times
		Array.Clear (ColorCorrection.EstimatedIlluminantColor.val, 0, ColorCorrection.EstimatedIlluminantColor.val.Length);
		ColorCorrection.p1 = 0;
		ColorCorrection.p2 = 0;
		for (int i = 0; i < m; i++) {
			// Reset the maximum value obtained for each image channel
			Array.Clear (ColorCorrection.max, 0, 3);
			// Obtain a set of N random samples into the image
			for (int j = 0; j < n; j++) {
				ColorCorrection.p1 = ColorCorrection.randomNumberGenerator.NextDouble ();
				ColorCorrection.p2 = ColorCorrection.randomNumberGenerator.NextDouble ();
				// Scaling by size minus one keeps indexes in range but means the last row and
				// column are never sampled.
				int row = (int)((height - 1) * ColorCorrection.p1);
				int col = (int)((width - 1) * ColorCorrection.p2);
				int pixelOffset = row * width + col;
				// Assumes three interleaved channels per pixel; an input with another channel
				// count would misread the buffer.
				pixelOffset *= 3;
				ColorCorrection.currentPixel [0] = ColorCorrection.pixels [pixelOffset];
				ColorCorrection.currentPixel [1] = ColorCorrection.pixels [pixelOffset + 1];
				ColorCorrection.currentPixel [2] = ColorCorrection.pixels [pixelOffset + 2];
				// Store the maximum estimates (R, G and B)
				for (int k = 0; k < 3; k++) {
					if (ColorCorrection.max [k] < ColorCorrection.currentPixel [k]) {
						ColorCorrection.max [k] = ColorCorrection.currentPixel [k];
					}
				}
			}

			for (int m2 = 0; m2 < 3; m2++) {
				// The per-round maxima of m rounds of n samples are summed, so the estimate grows
				// with m before normalising.
				ColorCorrection.EstimatedIlluminantColor.val [m2] += ColorCorrection.max [m2];
			}
		}
		// The mean of the three squared terms.
		double normFactor = (ColorCorrection.EstimatedIlluminantColor.val [0] * ColorCorrection.EstimatedIlluminantColor.val [0]
			+ ColorCorrection.EstimatedIlluminantColor.val [1] * ColorCorrection.EstimatedIlluminantColor.val [1] +
			ColorCorrection.EstimatedIlluminantColor.val [2] * ColorCorrection.EstimatedIlluminantColor.val [2]) / 3.0;
		// All-black samples make normFactor zero; the estimate then stays zero.
		normFactor = Math.Sqrt (normFactor) / 2.0;
		for (int l = 0; l < 3 && normFactor > 0.0; l++) {
			ColorCorrection.EstimatedIlluminantColor.val [l] /= normFactor;
		}

		return ColorCorrection.EstimatedIlluminantColor;
	}

	static Mat converted;

	static void RemoveColorCast(Mat input, Mat destination, Scalar illuminationEstimation)
	{
		// Get the image dimensions
		int height = input.rows ();
		int width = input.cols ();
		
		// Convert the image to CV_64F precision
		if (ColorCorrection.converted == null || ColorCorrection.converted.total () != input.total ()) {
			ColorCorrection.converted = new Mat (height, width, CvType.CV_64FC3);
		}
		input.convertTo (ColorCorrection.converted, CvType.CV_64FC3);
		
		// Perform the correction
		Core.divide (input, illuminationEstimation, destination);
		
		// Convert the matrix back to CV_8U precision
		destination.convertTo (destination, CvType.CV_8UC3);
	}

	/**
	 * Estimates the illuminant colour from random samples of the image and divides it out.
	 * @param input
	 * @param randomSampleSize
	 * @param numberOfRandomSamples
	 */
	public static Mat GetColorCorrectedMat(Mat input, int randomSampleSize, int numberOfRandomSamples)
	{
		// Perform illumination estimation
		Scalar illuminantColor = PerformIlluminationEstimation(input, randomSampleSize, numberOfRandomSamples);
		
		// Remove color cast
		Mat corrected = new Mat(input.size(), CvType.CV_64FC3);
		RemoveColorCast(input, corrected, illuminantColor);

		return corrected;
	}


}
