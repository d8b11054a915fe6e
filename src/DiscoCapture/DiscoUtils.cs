using System;
using OpenCVForUnity;

namespace DiscoCapture
{
    /// <summary>
    /// Various utilities specific to DiscoCapture lib
    /// </summary>
    public class DiscoUtils
    {
        /// <summary>
        /// Set reference width and height from pre-determined resolution options
        /// </summary>
        /// <param name="preset">the desired resolution preset</param>
        /// <param name="width">writes the width to this reference</param>
        /// <param name="height">writes the height to this reference</param>
        public static void Resolution(ResolutionPreset preset, out int width, out int height) {
            switch (preset) {
                case ResolutionPreset.FullHD:
                    width = 1920;
                    height = 1080;
                    break;
                case ResolutionPreset.HD:
                    width = 1280;
                    height = 720;
                    break;
                case ResolutionPreset.Medium:
                    width = 640;
                    height = 480;
                    break;
                case ResolutionPreset.Highest:
                    // An oversized request, so the camera picks the largest size it supports.
                    width = 9999;
                    height = 9999;
                    break;
                case ResolutionPreset.Lowest:
                    width = 50;
                    height = 50;
                    break;
                default:
                    // Unknown presets yield 0 x 0, so callers must handle an empty size.
                    width = height = 0;
                    break;
            }
        }

        /// <summary>
        /// Gets the median int value given a list of possible values
        /// </summary>
        /// <param name="values">Unsorted array of possible values</param>
        /// <param name="length">Don't iterate past this length</param>
        /// <param name="reductionFactor">reduces the number of total iterations by factor</param>
        /// <returns>The median value in the array</returns>
        public static int GetMedianInt(int[] values, int length, int reductionFactor = 1) {            
            // When reductionFactor > 1 this compacts every reductionFactor-th value to the front
            // of the array, so the caller's array is overwritten in place.
            int returnedLength = length;
            int i = 0;
            if (reductionFactor > 1) {
                int count = 0;
                // Example: length 10, factor 3 keeps indices 0, 3, 6, 9, giving 4 values.
                for (i = 0; i < length; i++) {
                    if (i % reductionFactor != 0) continue;
                    values[count] = values[i];
                    count++;
                }
                returnedLength = count;
            }       
            // Only the first returnedLength entries are sorted, so values past that range are left
            // untouched and never affect the result.
            Array.Sort(values, 0, returnedLength);
            int j = returnedLength / 2;
            // For an even count the two middle values are averaged with integer division, so 3 and
            // 6 give 4. A zero length makes j - 1 equal -1, which throws.
            return returnedLength % 2 == 0 ? (values[j] + values[j - 1]) / 2 : values[j];
        }

        public static short GetMedianShort(short[] values, int length) {
            // This sorts the caller's array in place. A length of 0 indexes at -1 and throws.
            Array.Sort(values, 0, length);
            int i = length / 2;
            // The sum is computed as int, so two large shorts cannot overflow before halving. The
            // average always lies between them, so the cast back to short is lossless.
            int res = length % 2 == 0 ? (values[i] + values[i - 1]) / 2 : values[i];
            return (short)res;
        }
    }
}
