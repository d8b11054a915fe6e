/*
 * Finds a board outline in the current camera frame and publishes its four corners. Process runs
 * preProcess first, which turns CaptureController.CameraMat into an inverted adaptive-threshold
 * binary image in _binaryMat, and findPolygonHull then reads that image. findPolygonHull takes
 * external contours, keeps the first whose area is in the configured range, and reduces its convex
 * hull to a polygon. Only a four-vertex polygon is sorted, has its bottom edge raised, and is
 * copied to ProcessorEnvironment.BoardCorners. Buffers are sized once in init from the preview
 * size and reused every frame.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using OpenCVForUnity;

using DiscoCapture;

namespace DiscoCapture
{
    public class EdgeProcessor
    {
        /// <summary>
        /// This is public and may be replaced by callers, so the thresholds read in preProcess and
        /// findPolygonHull may change between frames.
        /// </summary>
        public EdgeDetectionParams settings;

        /// <summary>
        /// Mats declared once to remove allocations when processing CPU frames
        /// </summary>
        private Mat
            _binaryMat,
            _fullSizeGray,
            _warpMat;
        /// <summary>
        /// Receives the convex hull as row indices into the chosen contour, not as points;
        /// findPolygonHull maps them back to coordinates.
        /// </summary>
        private MatOfInt _hullInt;

        private List<MatOfPoint> _polyPoints, _goodPolyPoints;
        private MatOfPoint2f _finalPolyPoints;
        private List<MatOfPoint> _edgeDetectionContours;

        /// <summary>
        /// Only sets initial list capacities, 20 and 10; the lists can still grow.
        /// </summary>
        private int _maxNumberOfContours = 20;
        /// <summary>
        /// Grows when a hull has more indices but never shrinks, so only the first entries up to
        /// the current hull length are valid.
        /// </summary>
        private int[] _hullIntArray;

        /// <summary>
        /// After SortCorners runs, holds the corners clockwise from top-left; it is overwritten in
        /// place each frame.
        /// </summary>
        private Point[] _finalPointsArray,
            _correctedSortedCorners = {
                new Point(0,0),
                new Point(0,0),
                new Point(0,0),
                new Point(0,0)
            };
        private Size _size;
        private double[]
            _srcPointArray,
            _dstPointArray;

        public EdgeProcessor(EdgeDetectionParams edgeParams)
        {
            init(edgeParams);
        }

        private void init(EdgeDetectionParams edgeParams)
        {
            settings = edgeParams;

            // Read once, so the mats below keep this size even if the preview size changes later.
            _size = new Size(CaptureController.PreviewWidth, CaptureController.PreviewHeight);
            _polyPoints = new List<MatOfPoint>(_maxNumberOfContours);
            _goodPolyPoints = new List<MatOfPoint>(_maxNumberOfContours / 2);
            _finalPolyPoints = new MatOfPoint2f();
            _edgeDetectionContours = new List<MatOfPoint>(64);
            _hullIntArray = new int[64];
            _hullInt = new MatOfInt();
            _binaryMat = new Mat(_size, CvType.CV_8UC1);
            _fullSizeGray = new Mat(_size, CvType.CV_8UC1);
            _warpMat = new Mat(_size, CvType.CV_8UC4);
            _srcPointArray = new double[8];
            // Four x,y pairs clockwise from top-left, all based on height; with a 480-high preview
            // they are (0,0), (479,0), (479,479), (0,479).
            _dstPointArray = new double[]{
                0, 0,
                (_size.height) - 1, 0,
                (_size.height) - 1, (_size.height) - 1,
                0, (_size.height) - 1
            };
        }

        /// <summary>
        /// False means no four-vertex polygon was found this frame, and BoardCorners keeps whatever
        /// an earlier frame published.
        /// </summary>
        public bool Process() {
            Mat preprocessedMat = preProcess();

            bool isValid = findPolygonHull();
            if (!isValid) return false;

            return true;
        }

        /// <summary>
        /// Preprocesses camera matrix for Edge processing
        /// </summary>
        private Mat preProcess()
        {
            Imgproc.cvtColor(CaptureController.CameraMat, _fullSizeGray, Imgproc.COLOR_BGR2GRAY);
            // OpenCV requires this kernel size to be odd and greater than 1.
            Imgproc.medianBlur(_fullSizeGray, _fullSizeGray, settings.pre_medianBlur_kSize);
            // With the inverted mean method, pixels darker than their local mean minus the offset
            // become 255, so dark outlines become white foreground for findContours.
            Imgproc.adaptiveThreshold(_fullSizeGray, _binaryMat, 255, Imgproc.ADAPTIVE_THRESH_MEAN_C, Imgproc.THRESH_BINARY_INV, settings.pre_adaptiveThresh_blockSize, settings.pre_adaptiveThresh_offset);
            return _binaryMat;
        }


        private bool findPolygonHull()
        {
            // The previous frame's contours are released, as in PolygonHullProcessor.
            foreach (MatOfPoint previous in _edgeDetectionContours)
                previous.Dispose();
            _edgeDetectionContours.Clear();
            // RETR_EXTERNAL returns only outermost contours, so shapes inside the outline are
            // ignored; the hierarchy is not needed and is disposed at once.
            using (Mat hierarchy = new Mat())
                Imgproc.findContours(_binaryMat, _edgeDetectionContours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_TC89_KCOS);
            int contourCount = _edgeDetectionContours.Count;

            MatOfPoint contour = null;
            MatOfPoint polygonMat = null;

            int i;
            // The first contour in range wins, not the largest: with a range of 1000 to 50000 and
            // areas 300, 12000, 40000, the 12000 contour is chosen.
            for (i = 0; i < contourCount; i++)
            {
                contour = _edgeDetectionContours[i];
                double contourArea = Imgproc.contourArea(contour);

                if (contourArea >= settings.minPolyArea && contourArea <= settings.maxPolyArea)
                {
                    polygonMat = contour;
                    break;
                }
            }

            if (polygonMat == null) return false;
            
            // The MatOfInt made in init is reused every frame.
            Imgproc.convexHull(polygonMat, _hullInt);

            int length = _hullInt.rows();
            if (_hullIntArray.Length < length) {
                Array.Resize(ref _hullIntArray, length);
            }

            Utils.copyFromMat(_hullInt, _hullIntArray);

            _finalPointsArray = new Point[length];
            int[] hullPoint = new int[2];

            for (int k = 0; k < length; k++)
            {
                // Each hull index is a contour row holding one x,y pair.
                polygonMat.get(_hullIntArray[k], 0, hullPoint);
                _finalPointsArray[k] = new Point(hullPoint[0], hullPoint[1]);
            }

            _finalPolyPoints.fromArray(_finalPointsArray);
            // Runs in place and treats the hull as a closed loop; the tolerance is a distance in
            // pixels.
            Imgproc.approxPolyDP(_finalPolyPoints, _finalPolyPoints, settings.polyApproxTolerance, true);

            // Any other vertex count, such as 3 or 5, is rejected.
            if (_finalPolyPoints.rows() == 4) {
                BoardUtils.SortCorners(ref this._correctedSortedCorners, _finalPolyPoints); //Arrange corners clockwise starting from top-left
                // In image coordinates y grows downward, so subtracting the offset from corners 2
                // and 3 moves the bottom edge up.
                float offsetBottom = BoardUtils.ComputeROIOffset(ref this._correctedSortedCorners, ProcessorEnvironment.GameBoard.cubeUnits);
                _correctedSortedCorners[2].y -= offsetBottom;
                _correctedSortedCorners[3].y -= offsetBottom;

                // A fresh list of copies is published, so later in-place changes to
                // _correctedSortedCorners on the next frame do not alter corners already handed out.
                List<Point> corners = new List<Point>();
                corners.Add(new Point(_correctedSortedCorners[0].x, _correctedSortedCorners[0].y));
                corners.Add(new Point(_correctedSortedCorners[1].x, _correctedSortedCorners[1].y));
                corners.Add(new Point(_correctedSortedCorners[2].x, _correctedSortedCorners[2].y));
                corners.Add(new Point(_correctedSortedCorners[3].x, _correctedSortedCorners[3].y));

                ProcessorEnvironment.BoardCorners = corners;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Verifies the quad corners lie inside the preview bounds with a small margin.
        /// </summary>
        private bool verifyQuad() {
            // Each corner is checked only against the borders it is nearest to; on a 640-wide
            // preview, a corner 1 at x = 638 exceeds 637 and fails.
            if (_correctedSortedCorners [0].x < 3 ||
                _correctedSortedCorners [1].x > CaptureController.PreviewWidth - 3 ||
                _correctedSortedCorners [2].x > CaptureController.PreviewWidth - 3 ||
                _correctedSortedCorners [3].x < 3 ||
                _correctedSortedCorners [0].y < 3 ||
                _correctedSortedCorners [1].y < 3 ||
                _correctedSortedCorners [2].y > CaptureController.PreviewHeight - 3 ||
                _correctedSortedCorners [3].y > CaptureController.PreviewHeight - 3) {
                return false;
            }
            return true;
        }
    }
}
