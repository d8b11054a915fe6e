/*
 * Static state shared across the capture pipeline: a camera flip flag, the detection mode, the
 * game board, the current HSV Mat and three lists of four corner points. There is one copy for the
 * whole program, and readers see whatever was last written.
 */
using UnityEngine;
using System.Collections.Generic;
using OpenCVForUnity;

namespace DiscoCapture
{
	public class ProcessorEnvironment 
	{
		public enum Type
		{
			Grid,
			Edge
		}
		
		public static bool FlipCamera = false;
	
		public static Type DetectionType = Type.Grid;

		public static DiscoGameBoard GameBoard;
		
		public static Mat HsvMat;
	
		/// <summary>
		/// Each list starts with four Point objects, so callers can set corners by index 0 to 3.
		/// </summary>
		public static List<Point> GridCorners = new List<Point> {new Point(), new Point(), new Point(), new Point()};
		public static List<Point> GridCornersWithPad = new List<Point> {new Point(), new Point(), new Point(), new Point()};
		public static List<Point> BoardCorners = new List<Point> {new Point(), new Point(), new Point(), new Point()};
	}
}
