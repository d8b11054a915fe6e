/*
 * Re-locates the four grid corners of a game board in each camera frame. Process first turns grid
 * corners into board corners in Grid mode, or uses board corners as they stand in Edge mode.
 * getPerspectiveCorrectedMat then warps CaptureController.CameraMat so those board corners land on
 * a square of side PreviewHeight, and keeps the inverse transform. Each grid corner is set in
 * warped space in TL, TR, BR, BL order, mapped back to camera space with that inverse, and
 * extended again into board corners, so ProcessorEnvironment.GridCorners and BoardCorners are both
 * read and rewritten. Two helpers refine a corner from a binary patch around it, by scanning
 * bright pixels or by fitting a four-sided polygon to a contour's convex hull.
 */
using System;
using System.Collections.Generic;
using OpenCVForUnity;
using UnityEngine;

namespace DiscoCapture
{
    public class CornerProcessor
    {
        private float _threshold = 40;
        private int _dDepth = CvType.CV_16S;
        private OpenCVForUnity.Mat _perspectiveCorrectedSubmat;
        private OpenCVForUnity.Mat _warp;
        private OpenCVForUnity.Mat _inversePerspectiveTransform;
        private OpenCVForUnity.Mat _cornerCorrectionMat;
        /// <summary>
        /// Fraction of a width used as the half-size of each corner patch; Init applies it to
        /// PreviewWidth and Process to the width of the warped square.
        /// </summary>
        private float _cornerAdjustmentPercentage = .08f;
        private OpenCVForUnity.Mat _grayMat;
        private OpenCVForUnity.Mat _sobelX;
        private OpenCVForUnity.Mat _sobelY;
        private OpenCVForUnity.Mat _sobelXY;
        private OpenCVForUnity.Mat _threshBinary;
        /// <summary>
        /// Half the side of a corner patch in pixels. A patch is 2 * _cornerAdjustment square and
        /// its origin sits this far left of and above the corner, so patch coordinate minus this
        /// value plus the corner gives the image coordinate.
        /// </summary>
        private int _cornerAdjustment;
        private float _extendCornerAmount;
        private double[] _srcPointArray;
        /// <summary>
        /// Destination corners of the warp as x,y pairs in TL, TR, BR, BL order, forming a square
        /// of side PreviewHeight - 1; the source corners are paired with them in the same order.
        /// </summary>
        private double[] _dstPointArray;
        private double[] _meanBuffer = new double[3];
        private OpenCVForUnity.Mat _cornerSubmatBrightCheck;
        private OpenCVForUnity.Point _tlBrightCheck = new OpenCVForUnity.Point();
        private OpenCVForUnity.Point _brBrightCheck = new OpenCVForUnity.Point();
        private OpenCVForUnity.Point _tL = new OpenCVForUnity.Point();
        private OpenCVForUnity.Point _bR = new OpenCVForUnity.Point();
        private float _cornerMethodBrightnessThreshold = 70f;
        private OpenCVForUnity.Mat _morphKernel;
        private OpenCVForUnity.Size _morphKernelSize = new OpenCVForUnity.Size(21, 21);
        /// <summary>
        /// Grown by getCorrectedCorner to hold one byte per pixel of a cornerMatSize square patch;
        /// it starts at one byte.
        /// </summary>
        private byte[] _cornerMatPixels = new byte[1];
        /// <summary>
        /// Inset, in warped pixels, of each expected grid corner from the two nearest edges of the
        /// warped square; computed only in Init.
        /// </summary>
        private int _cornerOffset;
        /// <summary>
        /// Hit positions collected per row or column by getCorrectedCorner before the median is
        /// taken; cleared and reused on every call.
        /// </summary>
        private List<int> _xMaxVals = new List<int>(16);
        private List<int> _yMaxVals = new List<int>(16);
        /// <summary>
        /// Scratch output of BoardUtils.SortCorners in getCorrectedCornerFromConvexHull, holding
        /// four entries.
        /// </summary>
        private Point[] _correctedSortedCorners = new Point[]
        {
            new Point(0, 0), new Point(0, 0), new Point(0, 0), new Point(0, 0)
        };
        private List<MatOfPoint> _contours = new List<MatOfPoint>(128);
        /// <summary>
        /// Hull indices copied out of a MatOfInt; grown when a hull has more than 64 points and
        /// never shrunk.
        /// </summary>
        private int[] _hullIntArray = new int[64];
        /// <summary>
        /// Contours whose area falls outside [10, 50000] are passed over when picking the corner
        /// contour.
        /// </summary>
        private float _cornerContourMinArea = 10f;
        private float _cornerContourMaxArea = 50000f;
        /// <summary>
        /// Epsilon, in pixels, that approxPolyDP uses when reducing a hull to a quadrilateral.
        /// </summary>
        private float _cornerHullPolyTolerance = 15;

        /// <summary>
        /// Runs Init, so CaptureController.PreviewWidth, PreviewHeight and PreviewSize and
        /// ProcessorEnvironment.GameBoard must already be set when a CornerProcessor is created.
        /// </summary>
        public CornerProcessor()
        {
            Init();
        }

        /// <summary>
        /// Sizes all buffers from the current preview size. _dstPointArray and _cornerOffset are
        /// computed only here, so Init must run again if the preview size changes.
        /// </summary>
        public void Init()
        {
            _srcPointArray = new double[8];
            _dstPointArray = new double[]
            {
                0, 0,
                CaptureController.PreviewHeight - 1, 0,
                CaptureController.PreviewHeight - 1, CaptureController.PreviewHeight - 1,
                0, CaptureController.PreviewHeight - 1
            };
            // Example: PreviewWidth 640 gives floor(51.2) = 51, so the corner mats are 102x102
            // until Process resizes them.
            _cornerAdjustment = Mathf.FloorToInt(CaptureController.PreviewWidth * _cornerAdjustmentPercentage);
            // The two board distances give the share of the half side that lies between the board
            // corner and the grid corner. With PreviewHeight 480, centerToCorner 10 and
            // centerToGridCorner 8 this is 480 * 2 / 10 / 2 = 48 pixels, truncated toward zero by
            // the cast.
            _cornerOffset = (int) ((CaptureController.PreviewHeight) *
                                (ProcessorEnvironment.GameBoard.centerToCorner() -
                                 ProcessorEnvironment.GameBoard.centerToGridCorner()) /
                                ProcessorEnvironment.GameBoard.centerToCorner() / 2);
            _cornerSubmatBrightCheck = new OpenCVForUnity.Mat(new OpenCVForUnity.Size(_cornerAdjustment, _cornerAdjustment), CvType.CV_8UC3);
            int cornerMatSize = _cornerAdjustment * 2;
            _cornerCorrectionMat = new OpenCVForUnity.Mat(cornerMatSize, cornerMatSize, CvType.CV_8UC3);
            _warp = new OpenCVForUnity.Mat(CaptureController.PreviewSize, CvType.CV_8UC3);
            _grayMat = new OpenCVForUnity.Mat(cornerMatSize, cornerMatSize, CvType.CV_8UC1);
            _sobelX = new OpenCVForUnity.Mat(cornerMatSize, cornerMatSize, CvType.CV_8UC1);
            _sobelY = new OpenCVForUnity.Mat(cornerMatSize, cornerMatSize, CvType.CV_8UC1);
            _sobelXY = new OpenCVForUnity.Mat(cornerMatSize, cornerMatSize, CvType.CV_8UC1);
            _threshBinary = new OpenCVForUnity.Mat(cornerMatSize, cornerMatSize, CvType.CV_8UC1);
            // Rectangular 21x21 structuring element anchored at its centre, (10,10).
            _morphKernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, _morphKernelSize, new Point(10, 10));
        }

        /// <summary>
        /// The first four entries of BoardCorners are taken as TL, TR, BR, BL to pair with
        /// _dstPointArray. The four GridCorners slots are overwritten by index, so that list must
        /// already hold four items.
        /// </summary>
        public void Process()
        {
            switch (ProcessorEnvironment.DetectionType)
            {
                case ProcessorEnvironment.Type.Grid:
                    // Grid mode derives board corners from the grid corners already stored; Edge
                    // mode keeps BoardCorners as it was set.
                    ProcessorEnvironment.BoardCorners = BoardUtils.ExtendCorners(ProcessorEnvironment.GridCorners,
                        ProcessorEnvironment.GameBoard.centerToCorner(),
                        ProcessorEnvironment.GameBoard.centerToGridCorner());
                    break;
                case ProcessorEnvironment.Type.Edge:
                    break;
            }

            // Fills _warp and _inversePerspectiveTransform, which the corner steps and the inverse
            // mapping below depend on, so it must run first.
            getPerspectiveCorrectedMat(ref ProcessorEnvironment.BoardCorners);
            // Recomputed from the warped square. With PreviewHeight 480 the submat is 479 wide,
            // giving floor(38.32) = 38 and a 76x76 correction mat, which replaces the one Init
            // sized from PreviewWidth.
            _cornerAdjustment = Mathf.FloorToInt(_perspectiveCorrectedSubmat.width() * _cornerAdjustmentPercentage);
            if (_cornerCorrectionMat.width() != _cornerAdjustment * 2)
            {
                int cornerMatSize = _cornerAdjustment * 2;
                _cornerCorrectionMat = new OpenCVForUnity.Mat(cornerMatSize, cornerMatSize, CvType.CV_8UC3);
            }

            // Each corner is found in warped coordinates, in the same TL, TR, BR, BL order as the
            // destination square.
            ProcessorEnvironment.GridCorners[0] =
                processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat,
                    CornerDirection.TL);
            ProcessorEnvironment.GridCorners[1] =
                processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat,
                    CornerDirection.TR);
            ProcessorEnvironment.GridCorners[2] =
                processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat,
                    CornerDirection.BR);
            ProcessorEnvironment.GridCorners[3] =
                processWarpedCorner(ref _perspectiveCorrectedSubmat, ref _cornerCorrectionMat,
                    CornerDirection.BL);

            // Maps the warped-space corners back to camera coordinates, then derives board corners
            // from them for the next frame's warp.
            ProcessorEnvironment.GridCorners =
                BoardUtils.GetInversePerspectiveCorners(ProcessorEnvironment.GridCorners, _inversePerspectiveTransform);
            ProcessorEnvironment.BoardCorners = BoardUtils.ExtendCorners(ProcessorEnvironment.GridCorners
                , ProcessorEnvironment.GameBoard.centerToCorner(),
                ProcessorEnvironment.GameBoard.centerToGridCorner());
        }

        /// <summary>
        /// Copies the first four sortedCorners into _srcPointArray as x,y pairs and builds forward
        /// and inverse perspective transforms between them and the destination square. It then
        /// warps CameraMat into _warp at PreviewHeight x PreviewHeight. It returns true on every
        /// path.
        /// </summary>
        private bool getPerspectiveCorrectedMat(ref List<Point> sortedCorners)
        {
            int j = 0;
            for (int i = 0; i < _srcPointArray.Length; i += 2)
            {
                _srcPointArray[i] = sortedCorners[j].x;
                _srcPointArray[i + 1] = sortedCorners[j].y;
                j++;
            }

            // Temporary 4x1 two-channel float mats, disposed once both transforms exist.
            var srcPoints = new Mat(4, 1, CvType.CV_32FC2);
            var dstPoints = new Mat(4, 1, CvType.CV_32FC2);

            srcPoints.put(0, 0, _srcPointArray);
            dstPoints.put(0, 0, _dstPointArray);
            var perspectiveTransform = Imgproc.getPerspectiveTransform(srcPoints, dstPoints);
            // The inverse transform is kept so Process can map the warped-space corners back to
            // camera space; the previous frame's is released.
            if (_inversePerspectiveTransform != null) _inversePerspectiveTransform.Dispose();
            _inversePerspectiveTransform = Imgproc.getPerspectiveTransform(dstPoints, srcPoints);
            Imgproc.warpPerspective(CaptureController.CameraMat, _warp, perspectiveTransform,
                new Size(CaptureController.PreviewHeight, CaptureController.PreviewHeight));
            perspectiveTransform.Dispose();
            srcPoints.Dispose();
            dstPoints.Dispose();

            // The submat shares _warp's pixels, so it is built once, after the first warp has
            // given _warp its square size, and later warps into that same buffer show through it.
            if (_perspectiveCorrectedSubmat == null)
            {
                // A side of PreviewHeight - 1 leaves out the last row and column of the warp.
                int side = CaptureController.PreviewHeight - 1;
                OpenCVForUnity.Rect r = new OpenCVForUnity.Rect(0, 0, side, side);
                _perspectiveCorrectedSubmat = _warp.submat(r);
            }

            return true;
        }

        /// <summary>
        /// Returns where the grid corner should sit in the warped square for dir, inset by
        /// _cornerOffset from the two nearest edges; the result depends only on dir, PreviewHeight
        /// and _cornerOffset. Example: PreviewHeight 480 and offset 48 give TL (48,48), TR
        /// (432,48), BR (432,432) and BL (48,432).
        /// </summary>
        private Point processWarpedCorner(ref Mat warpedMat, ref Mat cornerMat, CornerDirection dir)
        {
            Point idealCorner = new Point();
            switch (dir)
            {
                case CornerDirection.TL:
                    idealCorner.x = _cornerOffset;
                    idealCorner.y = _cornerOffset;
                    break;
                case CornerDirection.TR:
                    idealCorner.x = CaptureController.PreviewHeight - _cornerOffset;
                    idealCorner.y = _cornerOffset;
                    break;
                case CornerDirection.BR:
                    idealCorner.x = CaptureController.PreviewHeight - _cornerOffset;
                    idealCorner.y = CaptureController.PreviewHeight - _cornerOffset;
                    break;
                case CornerDirection.BL:
                    idealCorner.x = _cornerOffset;
                    idealCorner.y = CaptureController.PreviewHeight - _cornerOffset;
                    break;
            }

            return idealCorner;
        }

        /// <summary>
        /// Refines corner from a single-channel binary patch of side cornerMatSize. For the given
        /// direction it collects up to six column hits, one per row, and up to six row hits, one
        /// per column, and takes DiscoUtils.GetMedianInt of each list as the patch x and y.
        /// </summary>
        private Point getCorrectedCorner(Mat cornerSubmat, int cornerMatSize, CornerDirection direction, Point corner)
        {
            int arraySize = cornerMatSize * cornerMatSize;
            if (_cornerMatPixels.Length != arraySize)
            {
                Array.Resize(ref _cornerMatPixels, arraySize);
            }

            // The indexing below reads one byte per pixel, row-major, with rows cornerMatSize
            // bytes long.
            cornerSubmat.get(0, 0, _cornerMatPixels);
            // Once six hits are recorded the inner loops stop running, so later rows or columns
            // add nothing.
            int brightResultCount = 6;
            _xMaxVals.Clear();
            _yMaxVals.Clear();
            byte byteVal = 0;
            int resultCount = 0;
            int xResult = 0;
            int yResult = 0;

            switch (direction)
            {
                case CornerDirection.BR:
                    // BR takes rows from the top, each scanned leftward from the limit column, and
                    // records the rightmost non-zero column. The limit is (cornerMatSize - 1) *
                    // 0.65 truncated, which is 48 for cornerMatSize 76, and every scan in this
                    // method stays between 0 and that limit.
                    for (int y = 0; y < (int) ((cornerMatSize - 1) * 0.65f); ++y)
                    {
                        for (int x = (int) ((cornerMatSize - 1) * 0.65f); x >= 0 && resultCount < brightResultCount; --x)
                        {
                            byteVal = _cornerMatPixels[y * (cornerMatSize) + x];
                            if (byteVal > 0)
                            {
                                _xMaxVals.Add(x);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    // Columns from the left, each scanned upward from the limit row, recording the
                    // lowest non-zero row.
                    resultCount = 0;
                    for (int i = 0; i < (int) ((cornerMatSize - 1) * 0.65f); ++i)
                    {
                        for (int j = (int) ((cornerMatSize - 1) * 0.65f); j >= 0 && resultCount < brightResultCount; --j)
                        {
                            byteVal = _cornerMatPixels[j * (cornerMatSize) + i];
                            if (byteVal > 0)
                            {
                                _yMaxVals.Add(j);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    // With no hits an axis falls back to _cornerAdjustment, which maps back to the
                    // corner's own coordinate.
                    xResult = _xMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count, 1);

                    yResult = _yMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count, 1);

                    // From patch to image: a median x of 40 with _cornerAdjustment 38 and corner.x
                    // 48 gives 40 - 38 + 48 = 50.
                    return new Point(xResult - _cornerAdjustment + corner.x,
                        yResult - _cornerAdjustment + corner.y);
                case CornerDirection.TR:
                    // TR takes rows from the limit upward to 0, each scanned leftward from the
                    // limit column, and records the rightmost non-zero column.
                    for (int j = (int) ((cornerMatSize - 1) * 0.65f); j >= 0; --j)
                    {
                        for (int i = (int) ((cornerMatSize - 1) * 0.65f); i >= 0 && resultCount < brightResultCount; --i)
                        {
                            byteVal = _cornerMatPixels[j * (cornerMatSize) + i];
                            if (byteVal > 0)
                            {
                                _xMaxVals.Add(i);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    // Columns from the left, each scanned downward from row 0, recording the
                    // topmost non-zero row.
                    resultCount = 0;
                    for (int i = 0; i < (int) ((cornerMatSize - 1) * 0.65f); ++i)
                    {
                        for (int j = 0;
                            j < (int) ((cornerMatSize - 1) * .65f) && resultCount < brightResultCount;
                            ++j)
                        {
                            byteVal = _cornerMatPixels[j * (cornerMatSize) + i];
                            if (byteVal > 0)
                            {
                                _yMaxVals.Add(j);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    xResult = _xMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count, 1);

                    yResult = _yMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count, 1);

                    return new Point(xResult - _cornerAdjustment + corner.x,
                        yResult - _cornerAdjustment + corner.y);
                case CornerDirection.TL:

                    // TL takes rows from the limit upward, each scanned rightward from column 0,
                    // and records the leftmost non-zero column. It then takes columns from the
                    // limit leftward, each scanned downward, and records the topmost non-zero row.
                    for (int j = (int) ((cornerMatSize - 1) * 0.65f); j >= 0; --j)
                    {
                        for (int
                            i = 0;
                            i < (int) ((cornerMatSize - 1) * .65f) && resultCount < brightResultCount;
                            ++i)
                        {
                            byteVal = _cornerMatPixels[j * (cornerMatSize) + i];
                            if (byteVal > 0)
                            {
                                _xMaxVals.Add(i);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    resultCount = 0;
                    for (int i = (int) ((cornerMatSize - 1) * 0.65f); i >= 0; --i)
                    {
                        for (int
                            j = 0;
                            j < (int) ((cornerMatSize - 1) * .65f) && resultCount < brightResultCount;
                            ++j)
                        {
                            byteVal = _cornerMatPixels[j * (cornerMatSize) + i];
                            if (byteVal > 0)
                            {
                                _yMaxVals.Add(j);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    xResult = _xMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count, 1);

                    yResult = _yMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count, 1);

                    return new Point(xResult - _cornerAdjustment + corner.x,
                        yResult - _cornerAdjustment + corner.y);
                case CornerDirection.BL:
                    // BL records the leftmost non-zero column per row, as TL does. It then takes
                    // columns from the limit leftward, each scanned upward from the limit row, and
                    // records the lowest non-zero row.
                    for (int j = (int) ((cornerMatSize - 1) * 0.65f); j >= 0; --j)
                    {
                        for (int
                            i = 0;
                            i < (int) ((cornerMatSize - 1) * .65f) && resultCount < brightResultCount;
                            ++i)
                        {
                            byteVal = _cornerMatPixels[j * (cornerMatSize) + i];
                            if (byteVal > 0)
                            {
                                _xMaxVals.Add(i);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    resultCount = 0;
                    for (int i = (int) ((cornerMatSize - 1) * 0.65f); i >= 0; --i)
                    {
                        for (int j = (int) ((cornerMatSize - 1) * 0.65f); j >= 0 && resultCount < brightResultCount; --j)
                        {
                            byteVal = _cornerMatPixels[j * (cornerMatSize) + i];
                            if (byteVal > 0)
                            {
                                _yMaxVals.Add(j);
                                ++resultCount;
                                break;
                            }
                        }
                    }

                    xResult = _xMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_xMaxVals.ToArray(), _xMaxVals.Count, 1);

                    yResult = _yMaxVals.Count == 0
                        ? _cornerAdjustment
                        : DiscoUtils.GetMedianInt(_yMaxVals.ToArray(), _yMaxVals.Count, 1);

                    return new Point(xResult - _cornerAdjustment + corner.x,
                        yResult - _cornerAdjustment + corner.y);
            }

            // Reached only for a direction outside the four cases, and returns corner unchanged.
            return corner;
        }

        /// <summary>
        /// Refines corner by fitting a quadrilateral to a contour's convex hull. If no contour fits
        /// the area bounds, or the hull does not reduce to exactly four vertices, corner comes back
        /// unchanged.
        /// </summary>
        private Point getCorrectedCornerFromConvexHull(Mat source, Point corner, CornerDirection cornerDirection)
        {
            _contours.Clear();
            MatOfPoint2f dstVertices = new MatOfPoint2f();
            MatOfPoint cornerContour = null;
            // Only outer contours are found. The first one in findContours order with an area
            // within the bounds is used, not the largest.
            Imgproc.findContours(source, _contours, new Mat(), Imgproc.RETR_EXTERNAL,
                Imgproc.CHAIN_APPROX_TC89_KCOS);
            int contourCount = _contours.Count;
            for (int index = 0; index < contourCount; ++index)
            {
                double area = Imgproc.contourArea(_contours[index]);
                if (area >= _cornerContourMinArea && area <= _cornerContourMaxArea)
                {
                    cornerContour = _contours[index];
                    break;
                }
            }

            if (cornerContour == null)
            {
                return corner;
            }

            MatOfInt hullInt = new MatOfInt();
            // convexHull into a MatOfInt yields indices into cornerContour, not points.
            Imgproc.convexHull(cornerContour, hullInt);

            int size = hullInt.rows();
            if (_hullIntArray.Length < size)
            {
                Array.Resize(ref _hullIntArray, size);
            }

            Utils.copyFromMat(hullInt, _hullIntArray);
            Point[] hullPoints = new Point[size];
            int[] hullPoint = new int[2]; // [x,y]

            for (int j = 0; j < hullInt.rows(); j++)
            {
                // Each hull index selects one contour row, read as an int x,y pair.
                cornerContour.get(_hullIntArray[j], 0, hullPoint);
                hullPoints[j] = new Point(hullPoint[0], hullPoint[1]);
            }

            dstVertices.fromArray(hullPoints);
            // Closed polygon approximation with a 15-pixel tolerance; any vertex count other than
            // four falls through to returning corner.
            Imgproc.approxPolyDP(dstVertices, dstVertices, _cornerHullPolyTolerance, true);

            if (dstVertices.rows() == 4)
            {
                BoardUtils.SortCorners(ref _correctedSortedCorners, dstVertices);
                // Each direction takes x from one sorted vertex and y from another; TL, for
                // instance, uses the x of entry 3 and the y of entry 1. The result is then shifted
                // from patch to image coordinates as in getCorrectedCorner.
                switch (cornerDirection)
                {
                    case CornerDirection.TL:
                        Point detectedTL = new Point(_correctedSortedCorners[3].x - _cornerAdjustment + corner.x,
                            _correctedSortedCorners[1].y - _cornerAdjustment + corner.y);
                        return detectedTL;
                    case CornerDirection.TR:
                        Point detectedTR = new Point(_correctedSortedCorners[2].x - _cornerAdjustment + corner.x,
                            _correctedSortedCorners[0].y - _cornerAdjustment + corner.y);
                        return detectedTR;
                    case CornerDirection.BR:
                        Point detectedBR = new Point(_correctedSortedCorners[1].x - _cornerAdjustment + corner.x,
                            _correctedSortedCorners[3].y - _cornerAdjustment + corner.y);
                        return detectedBR;
                    case CornerDirection.BL:
                        Point detectedBL = new Point(_correctedSortedCorners[0].x - _cornerAdjustment + corner.x,
                            _correctedSortedCorners[2].y - _cornerAdjustment + corner.y);
                        return detectedBL;
                }
            }

            return corner;
        }
    }
}
