/*
 * Static helpers that put four detected board corners into a fixed order and derive geometry from
 * them. SortCorners reads four points from a Mat and assigns them to top-left, top-right,
 * bottom-right and bottom-left slots around their centroid. When ProcessorEnvironment.FlipCamera
 * is set, it then rotates the result by two slots. VerifyQuadAndSortCorners sorts and then checks
 * that the quad stays at least 3 pixels inside the preview frame; it reads the shared
 * rotateFlippedCornersBy so its checks follow the unrotated order. ExtendCorners and
 * GetInversePerspectiveCorners map sorted corners through perspective transforms. Several methods
 * reuse static buffers, so calls must not overlap.
 */
using OpenCVForUnity;
using UnityEngine;
using System.Collections.Generic;

namespace DiscoCapture
{
    public class BoardUtils
    {
        /// <summary>
        /// Offset added to each index in VerifyQuadAndSortCorners; SortCorners sets it to 0 or to
        /// CORNER_ROTATIONS_FOR_FLIP. The const is a compile-time value, so this initializer gets 2
        /// even though the const is declared below it.
        /// </summary>
        private static int rotateFlippedCornersBy = CORNER_ROTATIONS_FOR_FLIP;
        private const int CORNER_ROTATIONS_FOR_FLIP = 2;

        /// <summary>
        /// Scratch for one two-channel Mat row; each get call fills it with x then y.
        /// </summary>
        private static float[] _CurrentPoint = new float[2];
        /// <summary>
        /// Holds the unsorted points during a sort, then a copy of the sorted order that serves as
        /// the source for the flip rotation.
        /// </summary>
        private static Point[] _CornerBuffer = new Point[4] { new Point(0,0), new Point(0,0), new Point(0,0), new Point(0,0) };


        /// <summary>
        /// Checks an already sorted list (0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left)
        /// with no flip offset. Each corner must lie at least 3 pixels from the two frame edges it
        /// is nearest, so x = 3 passes and x = 2.9 fails. It indexes the list directly, so the list
        /// needs at least four entries.
        /// </summary>
        public static bool VerifyQuad(ref List<Point> cornersToSort, Size previewFrame)
        {
            if (cornersToSort[0].x < 3 ||
                cornersToSort[1].x > previewFrame.width - 3 ||
                cornersToSort[2].x > previewFrame.width - 3 ||
                cornersToSort[3].x <  3 ||
                cornersToSort[0].y < 3 ||
                cornersToSort[1].y < 3 ||
                cornersToSort[2].y > previewFrame.height - 3 ||
                cornersToSort[3].y > previewFrame.height - 3)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects any polygon that does not have exactly four rows, so SortCorners never reads
        /// missing rows. Otherwise it sorts into cornersToSort, which must already hold four Point
        /// objects, and applies the same 3-pixel margin test as VerifyQuad.
        /// </summary>
        public static bool VerifyQuadAndSortCorners(ref MatOfPoint2f finalPolyPoints, ref List<Point> cornersToSort, Size previewFrame)
        {
            if (finalPolyPoints.rows() != 4)
            {
                return false;
            }

            SortCorners(ref cornersToSort, finalPolyPoints);

            // Indices are shifted by rotateFlippedCornersBy, which the sort has just set, to undo
            // the flip rotation. With flip on, (0 + 2) % 4 = 2, and slot 2 holds the geometric
            // top-left, so each test still runs against the frame edges that corner is nearest.
            if (cornersToSort[rotateFlippedCornersBy % 4].x < 3                                             ||
                cornersToSort[(1 + rotateFlippedCornersBy) % 4].x > previewFrame.width - 3                  ||
                cornersToSort[(2 + rotateFlippedCornersBy) % 4].x > previewFrame.width - 3                  ||
                cornersToSort[(3 + rotateFlippedCornersBy) % 4].x < 3                                       ||
                cornersToSort[rotateFlippedCornersBy % 4].y < 3                                               ||
                cornersToSort[(1 + rotateFlippedCornersBy) % 4].y < 3                                       ||
                cornersToSort[(2 + rotateFlippedCornersBy) % 4].y > previewFrame.height - 3                 ||
                cornersToSort[(3 + rotateFlippedCornersBy) % 4].y > previewFrame.height - 3)
            {
                return false;
            }
         
         
            return true;
        }
            
        /// <summary>
        /// Orders four points by their quadrant around the centroid. Coordinates are written into
        /// the caller's existing Point objects, so cornersToReturn must hold four non-null Points.
        /// If two points fall in the same quadrant, the later one is written last and one slot
        /// keeps the value it held before.
        /// </summary>
        public static void SortCorners(ref Point[] cornersToReturn, MatOfPoint2f cornersMat)
        {
            for (int i = 0; i < 4; i++)
            {
                cornersMat.get(i, 0, _CurrentPoint);
                // Fresh points: after a sort the buffer holds the caller's own points.
                _CornerBuffer[i] = new Point(_CurrentPoint[0], _CurrentPoint[1]);
            }

            // Centroid of the four points. Image y grows downward, so a y below the centroid's y
            // means the top half.
            Point cornerCenter = FindCenterOfPoints(_CornerBuffer);

            for (int i = 0; i < 4; i++)
            {
                if (_CornerBuffer[i].x < cornerCenter.x)
                {
                    if (_CornerBuffer[i].y < cornerCenter.y)
                    {
                        cornersToReturn[0].x = _CornerBuffer[i].x;
                        cornersToReturn[0].y = _CornerBuffer[i].y;
                    }
                    else
                    {
                        cornersToReturn[3].x = _CornerBuffer[i].x;
                        cornersToReturn[3].y = _CornerBuffer[i].y;
                    }
                }
                else
                {
                    if (_CornerBuffer[i].y < cornerCenter.y)
                    {
                        cornersToReturn[1].x = _CornerBuffer[i].x;
                        cornersToReturn[1].y = _CornerBuffer[i].y;
                    }
                    else
                    {
                        cornersToReturn[2].x = _CornerBuffer[i].x;
                        cornersToReturn[2].y = _CornerBuffer[i].y;
                    }
                }
            }

            // Reset first so the offset always reflects this call's flip state, which
            // VerifyQuadAndSortCorners reads right after the sort.
            rotateFlippedCornersBy = 0;
            cornersToReturn.CopyTo(_CornerBuffer, 0);
            // With flip on, slot i takes the point from slot (i + 2) % 4, swapping 0 with 2 and 1
            // with 3; for example, the top-left point moves to slot 2. The slots then hold the
            // same Point objects in new positions rather than copies.
            if (ProcessorEnvironment.FlipCamera)
            {
                rotateFlippedCornersBy = CORNER_ROTATIONS_FOR_FLIP;
                cornersToReturn.CopyTo(_CornerBuffer, 0);
                for (int i = 0; i < 4; i++)
                {
                    cornersToReturn[i] = _CornerBuffer[(i + rotateFlippedCornersBy) % 4];
                }
            }
        }

        /// <summary>
        /// Same as the array overload. The list must already contain four Point objects.
        /// </summary>
        public static void SortCorners(ref List<Point> cornersToReturn, MatOfPoint2f cornersMat)
        {
            // Steps match the array overload; List.CopyTo below fills the buffer from the list.
            for (int i = 0; i < 4; i++)
            {
                cornersMat.get(i, 0, _CurrentPoint);
                // Fresh points: after a sort the buffer holds the caller's own points.
                _CornerBuffer[i] = new Point(_CurrentPoint[0], _CurrentPoint[1]);
            }

            Point cornerCenter = FindCenterOfPoints(_CornerBuffer);

            for (int i = 0; i < 4; i++)
            {
                if (_CornerBuffer[i].x < cornerCenter.x)
                {
                    if (_CornerBuffer[i].y < cornerCenter.y)
                    {
                        cornersToReturn[0].x = _CornerBuffer[i].x;
                        cornersToReturn[0].y = _CornerBuffer[i].y;
                    }
                    else
                    {
                        cornersToReturn[3].x = _CornerBuffer[i].x;
                        cornersToReturn[3].y = _CornerBuffer[i].y;
                    }
                }
                else
                {
                    if (_CornerBuffer[i].y < cornerCenter.y)
                    {
                        cornersToReturn[1].x = _CornerBuffer[i].x;
                        cornersToReturn[1].y = _CornerBuffer[i].y;
                    }
                    else
                    {
                        cornersToReturn[2].x = _CornerBuffer[i].x;
                        cornersToReturn[2].y = _CornerBuffer[i].y;
                    }
                }
            }

            rotateFlippedCornersBy = 0;
            cornersToReturn.CopyTo(_CornerBuffer, 0);
            if (ProcessorEnvironment.FlipCamera)
            {
                rotateFlippedCornersBy = CORNER_ROTATIONS_FOR_FLIP;
                cornersToReturn.CopyTo(_CornerBuffer, 0);
                for (int i = 0; i < 4; i++)
                {
                    cornersToReturn[i] = _CornerBuffer[(i + rotateFlippedCornersBy) % 4];
                }
            }
        }



        /// <summary>
        /// Arithmetic mean of the first four points; any further entries are ignored. For (0,0),
        /// (10,0), (10,10), (0,10) the result is (5,5).
        /// </summary>
        public static Point FindCenterOfPoints(List<Point> corners)
        {
            Point p0 = corners[0];
            Point p1 = corners[1];
            Point p2 = corners[2];
            Point p3 = corners[3];
            double sumX = (p0.x + p1.x + p2.x + p3.x);
            double sumY = (p0.y + p1.y + p2.y + p3.y);
            double avgX = sumX / 4f;
            double avgY = sumY / 4f;
            Point avg = new Point(avgX, avgY);            
            return avg;
        }

        /// <summary>
        /// Array form of the same mean, used by SortCorners on its buffer.
        /// </summary>
        public static Point FindCenterOfPoints(Point[] corners)
        {
            Point p0 = corners[0];
            Point p1 = corners[1];
            Point p2 = corners[2];
            Point p3 = corners[3];
            double sumX = (p0.x + p1.x + p2.x + p3.x);
            double sumY = (p0.y + p1.y + p2.y + p3.y);
            double avgX = sumX / 4f;
            double avgY = sumY / 4f;
            Point avg = new Point(avgX, avgY);
            return avg;
        }

        /// <summary>
        /// Expects sorted order, so 0-1 is the top edge and 2-3 the bottom edge. Returns
        /// blockHeight scaled by how much shorter the top edge is: a top of 80 px, a bottom of 100
        /// px and a blockHeight of 50 give (1 - 0.8) * 50 = 10. A longer top edge gives a negative
        /// value, and a zero-length bottom edge divides by zero.
        /// </summary>
        public static float ComputeROIOffset(ref Point[] corners, float blockHeight)
        {
            // difference between two closest corners
            Point closest0 = corners[0];
            Point closest1 = corners[1];
            Point furthest0 = corners[2];
            Point furthest1 = corners[3];
            float closeDist = Mathf.Sqrt(Mathf.Pow((float)(closest0.x - closest1.x), 2) + Mathf.Pow((float)(closest0.y - closest1.y), 2));
            float farDist = Mathf.Sqrt(Mathf.Pow((float)(furthest1.x - furthest0.x), 2) + Mathf.Pow((float)(furthest1.y - furthest0.y), 2));

            return (1f - (closeDist / farDist)) * blockHeight;
        }

        /// <summary>
        /// Maps the sorted corners through the given 3×3 transform. The Mats allocated on each call
        /// are released before it returns.
        /// </summary>
        public static List<Point> GetInversePerspectiveCorners(List<Point> sortedCorners, Mat inversePerspectiveTransform)
        {                       
            // Packs the four points as x,y pairs in sorted order; the +0 and -0 terms leave the
            // values unchanged.
            double[] cornersArray = new double[8] {sortedCorners[0].x+0, sortedCorners[0].y+0
                , sortedCorners[1].x-0, sortedCorners[1].y+0
                , sortedCorners[2].x-0, sortedCorners[2].y+0
                , sortedCorners[3].x+0, sortedCorners[3].y+0};
            

            Mat cornerMat = new Mat(4, 1, CvType.CV_32FC2);                                          //create mat of contour corners
            cornerMat.put(0, 0, cornersArray);                                                              //and store them in mat
            List<Point> perspectiveCorners = new List<Point>(4);                                            //declare and instantiate list to return containing transformed corners

            Mat perspectiveMat = new Mat(4, 1, CvType.CV_32FC2);                                            //declare perspectibe mat
            // Each point is multiplied by the 3×3 matrix and divided by its resulting third
            // coordinate, giving a new list of four points.
            Core.perspectiveTransform(cornerMat, perspectiveMat, inversePerspectiveTransform);                       //perform transformation
            Converters.Mat_to_vector_Point(perspectiveMat, perspectiveCorners);                             //then store within a list of points
            cornerMat.Dispose();
            perspectiveMat.Dispose();

            return perspectiveCorners;
        }

        /// <summary>
        /// Builds a homography from a 2×2 square centred on the diagonal intersection to the board
        /// corners, then pushes a larger square through it. With boardCenterToExtendedCorner 60 and
        /// boardCenterToGridCorner 50 the ratio is 1.2, so each output corner is where the square
        /// corner at ±1.2 maps. That point lies beyond the board corner on the board's own
        /// diagonal.
        /// </summary>
        public static List<Point> ExtendCorners(List<Point> sortedCorners, float boardCenterToExtendedCorner, float boardCenterToGridCorner)
        {                                                                               //finds corners of blockBoard extended to block edges
            _A[0] = sortedCorners[0].x;     //create double arrays of corner coordinates   A&b are extended diagonal edges (0-2, 1-3)
            _A[1] = sortedCorners[0].y;
            _A[2] = sortedCorners[2].x;
            _A[3] = sortedCorners[2].y;
            _B[0] = sortedCorners[1].x;
            _B[1] = sortedCorners[1].y;
            _B[2] = sortedCorners[3].x;
            _B[3] = sortedCorners[3].y;
            // _Center becomes the intersection of diagonals 0-2 and 1-3, which is also where the
            // square's centre maps under the homography built below.
            ComputeIntersectNonAlloc(_A, _B, _Center);

            List<Point> perspectiveCorners = new List<Point>(4);                                                //declare and instantiate list to return containing extended corners

            for (int i = 0, j = 0; i < 4; i++, j += 2)
            {
                _CornersPerspective[j] = sortedCorners[i].x;
                _CornersPerspective[j + 1] = sortedCorners[i].y;
            }
            // Square corners follow the same top-left, top-right, bottom-right, bottom-left order
            // as the sorted corners, so getPerspectiveTransform pairs each one with the matching
            // board corner.
            _CornersSquare[0] = _Center.x - 1;                               //create arrays of corners of square which has same center of board
            _CornersSquare[1] = _Center.y - 1;
            _CornersSquare[2] = _Center.x + 1;
            _CornersSquare[3] = _Center.y - 1;
            _CornersSquare[4] = _Center.x + 1;
            _CornersSquare[5] = _Center.y + 1;
            _CornersSquare[6] = _Center.x - 1;
            _CornersSquare[7] = _Center.y + 1;

            _SquareMat.put(0, 0, _CornersSquare);                                                                    //and store coordinates in mat
            _CornerMatPerspective.put(0, 0, _CornersPerspective);                                                   //same with board perspective mat
            // Only this new Mat is disposed before returning; _SquareMat and _CornerMatPerspective
            // are reused across calls.
            Mat perspTransformation = Imgproc.getPerspectiveTransform(_SquareMat, _CornerMatPerspective);           //find perspective transformation, then:

            float ratioOfBlockToBoard = boardCenterToExtendedCorner / boardCenterToGridCorner;             //find scalar ratio to square

            _CornersSquare[0] = _Center.x - ratioOfBlockToBoard;                             //create arrays of corners of square which has same center of board but extended corners
            _CornersSquare[1] = _Center.y - ratioOfBlockToBoard;
            _CornersSquare[2] = _Center.x + ratioOfBlockToBoard;
            _CornersSquare[3] = _Center.y - ratioOfBlockToBoard;
            _CornersSquare[4] = _Center.x + ratioOfBlockToBoard;
            _CornersSquare[5] = _Center.y + ratioOfBlockToBoard;
            _CornersSquare[6] = _Center.x - ratioOfBlockToBoard;
            _CornersSquare[7] = _Center.y + ratioOfBlockToBoard;
            _SquareMat.put(0, 0, _CornersSquare);                                                          //store new extended corners in mat as well then perform
            // Overwrites _CornerMatPerspective with the extended corners; the next call refills it
            // with board corners before using it as input.
            Core.perspectiveTransform(_SquareMat, _CornerMatPerspective, perspTransformation); // transform and store into same perspective mat
            Converters.Mat_to_vector_Point(_CornerMatPerspective, perspectiveCorners);          //then store within a list of points
            perspTransformation.Dispose();

            return perspectiveCorners;
        }

        /// <summary>
        /// Intersects the infinite line through a[0..1] and a[2..3] with the one through b[0..1]
        /// and b[2..3], writing into result instead of allocating. The denominator d is computed in
        /// float; parallel or coincident lines make d zero, and the coordinates become infinite or
        /// NaN. Example: a = (0,0)-(2,2) and b = (0,2)-(2,0) give d = -8 and result (1,1).
        /// </summary>
        public static void ComputeIntersectNonAlloc(double[] a, double[] b, Point result)
        {
            double x1 = a[0], y1 = a[1], x2 = a[2], y2 = a[3];
            double x3 = b[0], y3 = b[1], x4 = b[2], y4 = b[3];
            float d = (float)(x1 - x2) * (float)(y3 - y4) - (float)(y1 - y2) * (float)(x3 - x4);
            result.x = ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) / d;
            result.y = ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) / d;
        }


        //PRIVATE
        private static double[] _A = new double[4];
        /// <summary>
        /// _A holds diagonal 0-2 and _B holds diagonal 1-3, each as x1, y1, x2, y2, for
        /// ComputeIntersectNonAlloc.
        /// </summary>
        private static double[] _B = new double[4];
        private static Point _Center = new Point(0, 0);
        private static double[] _CornersPerspective = new double[8];
        private static double[] _CornersSquare = new double[8];
        /// <summary>
        /// 4×1 two-channel float Mats reused by ExtendCorners: _SquareMat holds square corners, and
        /// _CornerMatPerspective holds first the board corners and then the transformed output.
        /// </summary>
        private static Mat _SquareMat = new Mat(4, 1, CvType.CV_32FC2);                                         //create mat of square corners
        private static Mat _CornerMatPerspective = new Mat(4, 1, CvType.CV_32FC2);
	}
}
