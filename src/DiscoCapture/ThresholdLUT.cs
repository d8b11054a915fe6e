/*
 * Holds two threshold lookup tables. Blank thresholds are 256 ints indexed by a brightness value.
 * White saturation thresholds are CCTIndexCount blocks of 256 bytes, indexed as cctBin * 256 +
 * brightness. The original tables are serialized. The adjusted copy is not serialized and has to
 * be built with InitDefaultThresholds or InitServerThresholds before GetWhiteSatThreshold is
 * called. AdjustWhiteSatThresholds shifts the adjusted copy by a running offset. CCTIndexCount is
 * static, so the last table initialized sets it for every instance.
 */
using System;
using UnityEngine;
using OpenCVForUnity;

namespace DiscoCapture
{
    [Serializable]
    public class ThresholdLUT
    {
        public bool initializedFromServer = false;

#pragma warning disable 0649
        public int[] originalBlankValThresholds;
        public byte[] originalWhiteSatThresholds;

        [NonSerialized] public byte[] adjustedWhiteSatThresholds;

        [NonSerialized] public int currentWhiteSatOffset = 0;
        
        public static int CCTIndexCount = 0;
        private static byte _DefaultWhiteSatThresh = 32;
#pragma warning restore 0649

        public ThresholdLUT()
        { }

        public void InitDefaultThresholds()
        {
            InitBlankDefaults();
            InitWhiteDefaults();
        }

        public void InitServerThresholds()
        {
            // originalWhiteSatThresholds must already be filled, or reading Length throws.
            int origSatLength = originalWhiteSatThresholds.Length;
            
            // A length that is not a whole number of 256-byte blocks falls back to the defaults.
            // For example, 25600 bytes gives 100 CCT bins.
            if (origSatLength % 256 != 0) {
                InitDefaultThresholds();
                return;
            }
            
            CCTIndexCount = origSatLength / 256;

            adjustedWhiteSatThresholds = new byte[origSatLength];

            for (int i = 0; i < origSatLength; i++) {
                adjustedWhiteSatThresholds[i] = originalWhiteSatThresholds[i];
            }
        }

        public byte GetWhiteSatThreshold(int frameIndex, int col, int row)
        {
            float cct = ColorClassifierData.FinalCCTs[frameIndex];
            // avgVal is a byte from 0 to 255, so it always stays inside one 256-entry block.
            byte avgVal = OriginalBlankClassifier.GridBrighnessMap[col, row][frameIndex];
            
            // Inverse equation for converting a CCT to our zero based index looks like:
            // i = roundDown((cct - CCT_MIN) / (CCT_MAX - CCT_MIN) * numIndices)
            int cctIndex = Mathf.FloorToInt((float)((cct - ColorClassifierData.MinCCTFromData) / (ColorClassifierData.MaxCCTFromData - ColorClassifierData.MinCCTFromData) * CCTIndexCount));
            // For example, with a data range of 2000 to 8000, a CCT of 5000 and 100 bins, the
            // index is 50, and avgVal 120 reads entry 12920. A CCT at the maximum gives 100,
            // clamped to 99, and a CCT below the minimum clamps to 0.
            cctIndex = Mathf.Clamp(cctIndex, 0, CCTIndexCount - 1);
            
            return adjustedWhiteSatThresholds[cctIndex * 256 + avgVal];
        }

        private void InitBlankDefaults()
        {
            originalBlankValThresholds = new int[256];

            for (int index = 0; index < originalBlankValThresholds.Length; index++) {
                // Computes index - index * 5 / 255, truncated. For example, 255 gives 250 and 100
                // gives 98.
                originalBlankValThresholds[index] = (int)(index + index / 255.0f * -5);
            }
        }

        public void InitBlankWithNewOffsetFactor(int offsetFactor)
        {
            for (int index = 0; index < originalBlankValThresholds.Length; index++) {
                // The same formula with a chosen factor. A positive factor raises the thresholds:
                // for example, 10 at index 255 gives 265. The int table allows values above 255.
                originalBlankValThresholds[index] = (int)(index + index / 255.0f * offsetFactor);
            }
        }

        private void InitWhiteDefaults()
        {
            CCTIndexCount = 100;
            
            int totalArrayLength = 256 * CCTIndexCount;
            originalWhiteSatThresholds = new byte[totalArrayLength];
            adjustedWhiteSatThresholds = new byte[totalArrayLength];

            for (int index = 0; index < originalWhiteSatThresholds.Length; index++) {
                originalWhiteSatThresholds[index] = _DefaultWhiteSatThresh;
                adjustedWhiteSatThresholds[index] = _DefaultWhiteSatThresh;
            }
        }

        public bool AdjustWhiteSatThresholds(int adjustmentAmount)
        {
            bool wasUpdateSuccess = false;
            // Each call moves the offset by at most one step.
            adjustmentAmount = Mathf.Clamp(adjustmentAmount, -1, 1);
            currentWhiteSatOffset += adjustmentAmount;

            for (int index = 0; index < originalWhiteSatThresholds.Length; index++) {
                byte oldVal = adjustedWhiteSatThresholds[index];
                // Clamping before the byte cast stops wraparound. For example, an original of 32
                // with an offset of -40 gives 0, not 248.
                byte newVal = (byte)Mathf.Clamp(originalWhiteSatThresholds[index] + currentWhiteSatOffset, 0, 255);
                adjustedWhiteSatThresholds[index] = newVal;

                // if update was ever a success, we don't need to catch failures, we're looking to see if ANY updates will succeed
                wasUpdateSuccess = wasUpdateSuccess || (oldVal != newVal); 
            }

            // If no entry changed because everything is already at 0 or 255, the step is undone so
            // the offset stays in range, and false is returned.
            if (!wasUpdateSuccess) {
                currentWhiteSatOffset -= adjustmentAmount;
            }

            return wasUpdateSuccess;
        }
    }
}
