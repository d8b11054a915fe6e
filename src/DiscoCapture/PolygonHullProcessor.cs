/*
 * Finds the largest external contour in a binary image whose area lies within fixed bounds, takes
 * its convex hull and simplifies the hull into a polygon. Every buffer is reused between calls,
 * including the returned MatOfPoint2f, so its contents change on the next Process call and a
 * caller that keeps the result must copy it. The contours found on one call are disposed at the
 * start of the next.
 */
using UnityEngine;
using System.Collections.Generic;
using OpenCVForUnity;

namespace DiscoCapture
{
	public class PolygonHullProcessor
	{
		private List<MatOfPoint> _contours;
		private int[] _hullIntArray;
		private MatOfPoint2f _finalPolyPoints;
		private MatOfPoint _bestContour;
		/// <summary>
		/// A zero-row sentinel meaning "nothing found". It is not in _contours, so the dispose loop
		/// never releases it.
		/// </summary>
		private readonly MatOfPoint _noContour = new MatOfPoint();

		/// <summary>
		/// The bounds are in square pixels, matching the values contourArea returns.
		/// </summary>
		private int _minArea = 8000;
		private int _maxArea = 900000;
		/// <summary>
		/// The approxPolyDP epsilon, in pixels: the farthest the simplified polygon may stray from
		/// the hull.
		/// </summary>
		private double _polyTolerance = 15;
		
		public PolygonHullProcessor()
		{ 
			Init();
		}

		public void Init() 
		{
			_contours = new List<MatOfPoint>(128);
			_hullIntArray = new int[64];
			_finalPolyPoints = new MatOfPoint2f();
			_bestContour = new MatOfPoint();
		}
		
		public MatOfPoint2f Process(Mat matToProcess) 
		{
			// The previous frame's contours, the best one among them, are released.
			foreach (MatOfPoint contour in _contours)
				contour.Dispose();
			_contours.Clear();
			// Resetting to the sentinel makes a frame with no qualifying contour fail the rows()
			// check and return null.
			_bestContour = _noContour;

			using (Mat hierarchy = new Mat())
				Imgproc.findContours( matToProcess, _contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_TC89_KCOS );

			int largestArea = 0;
			int contourArea = 0;

			int contourCount = _contours.Count;

			for (int index = 0; index < contourCount; index++) {
				contourArea = (int)Imgproc.contourArea(_contours[index]);

				// The strict > keeps the first of equal areas. For example, areas 5000, 12000 and
				// 950000 pick 12000, since the other two fall outside 8000 to 900000.
				if (contourArea > largestArea && contourArea >= _minArea && contourArea <= _maxArea) {
					largestArea = contourArea;
					_bestContour = _contours[index];
				}
			}

			if (_bestContour.rows() == 0) {
				return null;
			}
		
			MatOfInt hullMatOfInt = new MatOfInt();
			// With a MatOfInt, convexHull returns indices into the contour's points, not the
			// points themselves.
			Imgproc.convexHull(_bestContour, hullMatOfInt);

			int numHullEntries = hullMatOfInt.rows();

			// The array only grows, and any entries past numHullEntries are left over from earlier
			// calls.
			if (_hullIntArray.Length < numHullEntries) {
				System.Array.Resize(ref _hullIntArray, numHullEntries);
			}

			Utils.copyFromMat(hullMatOfInt, _hullIntArray);
			hullMatOfInt.Dispose();

			Point[] hullPoints = new Point[numHullEntries];
			int[] hullPoint = new int[ 2 ];
			
			for ( int i = 0; i < numHullEntries; i++ ) {
				// Reads the x and y of the contour point at the given hull index.
				_bestContour.get(_hullIntArray[i], 0, hullPoint);
				hullPoints[i] = new Point(hullPoint[0], hullPoint[1] );
			}
			
			_finalPolyPoints.fromArray(hullPoints);
			
			// Simplifies the closed polygon in place.
			Imgproc.approxPolyDP(_finalPolyPoints, _finalPolyPoints, _polyTolerance, true);

			return _finalPolyPoints;
    	}
    }
}
