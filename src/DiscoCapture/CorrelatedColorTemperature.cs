/*
 * Estimates a colour temperature in kelvin from the average colour of an image. Process takes the
 * per-channel mean of the whole mat, or of its masked pixels only. rgbToTemp then bisects over
 * 1000 to 40000 K, asking colorTemperature2rgb for the modelled colour at each midpoint and
 * comparing its blue-to-red ratio with the measured one.
 */
using System;
using OpenCVForUnity;

namespace DiscoCapture
{
    public class CorrelatedColorTemperature
    {
        private double _avgR;
        private double _avgG;
        private double _avgB;
        private double _x;
        private double _y;
        private double _z;
        private double _cct;
        /// <summary>
        /// Four slots because the mean is a four-element scalar; only the first three are read.
        /// </summary>
        private double[] _avgRGB = new double[4];

        public CorrelatedColorTemperature()
        {
        }

        /// <summary>
        /// Channel 0 of mat is treated as red and channel 2 as blue when the ratios are compared.
        /// </summary>
        public double Process(Mat mat, Mat mask = null)
        {
            if (mask == null)
            {
                Core.meanNonAlloc(mat, _avgRGB);
            }
            else
            {
                Core.meanNonAlloc(mat, mask, _avgRGB);
            }

            _avgR = _avgRGB[0];
            _avgG = _avgRGB[1];
            _avgB = _avgRGB[2];

            return rgbToTemp(_avgRGB);
        }

        // https://stackoverflow.com/questions/8416991/in-javascript-how-do-you-convert-a-color-temperature-to-rgb
        private double[] colorTemperature2rgb(double kelvin)
        {
            // Works in hundreds of kelvin. Below 66 (6600 K) red is 255 while green and blue
            // follow log curves; from 66 up blue is 255 while red and green fall. Each channel is
            // clamped to 0..255 and rounded.
            double temp = kelvin / 100.0;
            double red, green, blue;
            if (temp < 66)
            {
                red = 255;
            }
            else
            {
                red = temp - 55;
                red = 351.97690566805693 + 0.114206453784165 * (red) - 40.25366309332127 * Math.Log(red);
                if (red < 0)
                {
                    red = 0;
                }
                if (red > 255)
                {
                    red = 255;
                }
            }

            /* Calculate green */
            if (temp < 66)
            {
                green = temp - 2;
                green = -155.25485562709179 - 0.44596950469579133 * (green) + 104.49216199393888 * Math.Log(green);
                if (green < 0)
                {
                    green = 0;
                }
                if (green > 255)
                {
                    green = 255;
                }
            }
            else
            {
                green = temp - 50;
                green = 325.4494125711974 + 0.07943456536662342 * (green) - 28.0852963507957 * Math.Log(green);
                if (green < 0)
                {
                    green = 0;
                }
                if (green > 255)
                {
                    green = 255;
                }
            }

            /* Calculate blue */
            if (temp >= 66)
            {
                blue = 255;
            }
            else
            {
                // At or below 2000 K blue is 0, so the modelled blue-to-red ratio is 0 there.
                if (temp <= 20)
                {
                    blue = 0;
                }
                else
                {
                    blue = temp - 10;
                    blue = -254.76935184120902 + 0.8274096064007395 * (blue) + 115.67994401066147 * Math.Log(blue);
                    if (blue < 0)
                    {
                        blue = 0;
                    }
                    if (blue > 255)
                    {
                        blue = 255;
                    }
                }
            }

            return new double[] {Math.Round(red), Math.Round(green), Math.Round(blue)};
        }

        /// <summary>
        /// Stops once the interval is at most 0.4 K; 39000 K halves below that after 17 steps, and
        /// the last midpoint is rounded. The modelled blue/red ratio rises with temperature, so a
        /// model ratio at or above the measured one lowers the upper bound. If measured red is 0,
        /// the measured ratio is infinite or NaN, the comparison is false every time, and the
        /// result approaches 40000.
        /// </summary>
        private double rgbToTemp(double[] rgb)
        {
            double temp = 0;
            double[] testRGB = new double[3];
            double epsilon = .4;
            double minTemp = 1000;
            double maxTemp = 40000;

            while (maxTemp - minTemp > epsilon)
            {
                temp = (maxTemp + minTemp) / 2.0;
                testRGB = colorTemperature2rgb(temp);
                if ((testRGB[2] / testRGB[0]) >= (rgb[2] / rgb[0]))
                {
                    maxTemp = temp;
                }
                else
                {
                    minTemp = temp;
                }
            }

            return Math.Round(temp);
        }
    }
}
