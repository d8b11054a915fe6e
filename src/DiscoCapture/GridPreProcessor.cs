using System;
using UnityEngine;
using OpenCVForUnity;

namespace DiscoCapture
{
    /// <summary>
    /// Primary preprocessor
    /// </summary>
    public class GridPreProcessor
    {
        public delegate void HandleClaheMat(Mat claheMat);
        public event HandleClaheMat OnClahe;

        public delegate void HandleBlur(Mat blurMat);
        public event HandleBlur OnBlur;

        private Mat
            _grayMat,
            _threshMat, 
            _sobelXMat,
            _sobelYMat,
            _sobelXYMat,
            _absGradX,
            _absGradY,
            _preProcessKernel;
        public Mat resultMat;

        //Range of 1-9 should be fine
        private int _gaussianAmount = 3;

        private int _gaussianX = 0;
        private int _gaussianY = 0;
        /// <summary>
        /// Sobel writes 16-bit signed output here, so the _sobelX/Y Mats are reallocated to that
        /// type despite being created as 8UC1.
        /// </summary>
        private int _dDepth = CvType.CV_16S; //Grayscale Only

        //Threshold for binary filter, should yield well defined white noise around cubes, cell lines and edges
        private float _binaryNoiseThreshold = 40f;

        //For filling noise in between game pieces and preserving edge information
        private Size _morphKernelSize = new Size(7, 7);

        public GridPreProcessor() {
            Init();
        }

        public void Init()
        {
            Size size = CaptureController.PreviewSize;
            _grayMat = new Mat(size, CvType.CV_8UC1);
            _absGradX = new Mat(size, CvType.CV_8UC1);
            _absGradY = new Mat(size, CvType.CV_8UC1);
            _sobelXMat = new Mat(size, CvType.CV_8UC1);
            _sobelYMat = new Mat(size, CvType.CV_8UC1);
            _sobelXYMat = new Mat(size, CvType.CV_8UC1);
            _threshMat = new Mat(size, CvType.CV_8UC1);
            resultMat = new Mat(size, CvType.CV_8UC1);

            _preProcessKernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, _morphKernelSize);
        }

        public Mat Process() {
            Imgproc.cvtColor(
                CaptureController.CameraMat, 
                _grayMat,
                Imgproc.COLOR_RGB2GRAY
			);                                                              //Colors turned to grayscale

            // CLAHE runs before the blur, so the flood-fill feedback in GridCenterMassProcessor
            // affects the gradients on the next frame.
            CLAHEProcessor.ApplyWindowClahe(_grayMat, _grayMat);        //Local contrast equalization for uniform lighting

            Imgproc.GaussianBlur(
                _grayMat, 
                _grayMat, 
                new Size(_gaussianAmount, _gaussianAmount), 
                _gaussianX, 
                _gaussianY, 
                Core.BORDER_DEFAULT
			);                           //Gaussian Blur, sigma derived from ksize, preserves more information than median
            
            // Using signed depth keeps negative gradients, so dark-to-light and light-to-dark
            // edges both survive convertScaleAbs.
            Imgproc.Sobel(
                _grayMat, 
                _sobelXMat, 
                _dDepth, 
                1, 
                0, 
                3, 
                1, 
                0, 
                Core.BORDER_DEFAULT
			);               //Calculate Gradient in X Direction
            Imgproc.Sobel(
                _grayMat, 
                _sobelYMat, 
                _dDepth, 
                0, 
                1, 
                3, 
                1, 
                0, 
                Core.BORDER_DEFAULT
			);               //Calculate Gradient in Y Direction
            Core.convertScaleAbs(_sobelXMat, _absGradX);                  //Calculates absolute value on gradients
            Core.convertScaleAbs(_sobelYMat, _absGradY); 
            // Each axis is weighted by half, so the sum stays within 0 to 255.
            Core.addWeighted(_absGradX, 0.5, _absGradY, 0.5, 0, _sobelXYMat); //Combine adjacent pixel weightings after abs

            // Weak gradients at or below 40 become white, so edges end up black. The opening then
            // removes small white specks between pieces.
            Imgproc.threshold(_sobelXYMat, _threshMat, _binaryNoiseThreshold, 255, Imgproc.THRESH_BINARY_INV);                  //Bring to an inverted binary image, T=>40, maxVal where <= T
            
            Imgproc.morphologyEx(                                           
                _threshMat, 
                resultMat, 
                Imgproc.MORPH_OPEN, 
                _preProcessKernel
			);                       //Morphological opening of the thresholded image

            return resultMat;
        }
    }
}
