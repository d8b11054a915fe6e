using System;

namespace DiscoCapture {
    [Serializable]
    public class CaptureServerData {
        public double minCCT;
        public double maxCCT;
        public CaptureBlockColorData red;
        public CaptureBlockColorData orange;
        public CaptureBlockColorData yellow;
        public CaptureBlockColorData green;
        public CaptureBlockColorData blue;
        public CaptureBlockColorData purple;
        public CaptureBlockColorData pink;
        public CaptureBlockColorData white;
        public ThresholdLUT thresholds;
        public RoiOffsets offsets;


        /// <summary>
        /// White is left out because its channel values are not hue angles.
        /// </summary>
        public void CorrectHueAngleWraparound() {
            FixTheData(red.channelVals);
            FixTheData(orange.channelVals);
            FixTheData(yellow.channelVals);
            FixTheData(green.channelVals);
            FixTheData(blue.channelVals);
            FixTheData(purple.channelVals);
            FixTheData(pink.channelVals);
        }

        void FixTheData(double[] hueVals) {
            // Each value is compared with the next one, from the end back to the start. A jump of
            // 180 or more degrees moves the current value a full turn toward its neighbor, so
            // interpolating across temperatures does not sweep the long way around the hue circle.
            for (int index = hueVals.Length - 2; index >= 0; index--) {
                int indexPlusOne = index + 1;
                double valThis = hueVals[index];
                double valPlus = hueVals[indexPlusOne];
                // The values are changed in place, so each value is compared with a neighbor this
                // loop has already moved into place.
                if (valPlus - valThis >= 180d) {
                    hueVals[index] += 360;
                }
                else if (valPlus - valThis <= -180d) {
                    hueVals[index] -= 360;
                }
            }
        }
    }

    [Serializable]
    public class CaptureBlockColorData {
        public double[] cctVals;
        public double[] channelVals;
    }
}
