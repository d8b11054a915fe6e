/*
 * Classifies each cell of a 13 by 13 board from several buffered camera frames. Initialize derives
 * cell geometry from the warped grid image, keeps one full copy of that image per frame slot, and
 * carves one submatrix per cell per slot, each wrapped in a RoiData. CopyFrameToBuffer copies the
 * live grid image into a slot and records its color temperature. ClassifyAllBlocks then votes each
 * cell's per-frame colors into BlockColors. Per-pixel work goes through static scratch arrays that
 * every call overwrites, so calls must not overlap, and Initialize must run before anything else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DiscoCapture {
    public class ColorClassifier {
        /// <summary>
        /// Indexed [col, row] with row 0 at the bottom of the image, because InitBuffers stores
        /// image row r at grid row 12 - r.
        /// </summary>
        public static BlockColor[,] BlockColors = new BlockColor[13, 13];

        private static int _FrameBufferLength;
        private static int _RoiPixelCount;
        private static int _RoiChannelCount = 3;
        private static int _RoiTotalDataLength;
        /// <summary>
        /// Minimum seconds between the first slot of a pass and reporting completion; at 0, any
        /// elapsed time is enough.
        /// </summary>
        public const float REQ_PROCESS_TIME = 0f;
        private static float _startProcessTime = 0f;
        private static bool _onePassComplete = false;

        /// <summary>
        /// Per-hue-index counters for the ROI being processed, sized for hue indices 0 to 6.
        /// _HueModeTotals sums raw hues and _HueDistanceTotals sums distances for the same index.
        /// </summary>
        private static int[] _HueModeCounts = new int[7];
        /// <summary>
        /// Indexed by the BlockColor value cast to int, so every BlockColor value must be below 9.
        /// </summary>
        private static int[] _BlockColorModeCounts = new int[9];
        private static int[] _HueModeTotals = new int[7];
        private static int[] _HueDistanceTotals = new int[7];
        /// <summary>
        /// Pixels whose value channel is 0 or 255 are left out of hue voting and, for colored
        /// blocks, out of recorded data.
        /// </summary>
        private static byte _HueBrightnessThreshLow = 1;
        private static byte _HueBrightnessThreshHigh = 254;
        private static int _RoiInset = 0;
        
        private static OpenCVForUnity.Mat _GridMatrix;
        private static OpenCVForUnity.Mat _BlankThresholdMask;
        private static OpenCVForUnity.Mat[,] _GridRoiSubmats;
        private static OpenCVForUnity.Mat[,] _GridMaskSubmats;

        /// <summary>
        /// Indexed [col, row][frame], the same layout as _BufferedRois.
        /// </summary>
        private static RoiData[,][] _RoiBuffer;

        private static byte[] _CurrentHueData;
        private static byte[] _CurrentSatData;
        private static byte[] _CurrentValData;
        private static float[] _CCTs;
        /// <summary>
        /// Eight reference hues per frame slot, but GetClosestHueIndex compares only the first
        /// seven.
        /// </summary>
        private static byte[][] _MeasuredHues;

        private static float _CubePixels;
        private static float _GutterPixels;
        private static float _Step;
        private static int _RoiSize;
        private static int _BlankFirstIndex;
        private static int _BlankLastIndex;
        private static int _WhiteFirstIndex;
        private static int _WhiteLastIndex;
        private static int _BlankColLow;
        private static int _BlankColHigh;
        private static int _WhiteColLow;
        private static int _WhiteColHigh;

        /// <summary>
        /// Each slot holds a full copy of the grid image. The submats in _BufferedRois share its
        /// memory, so copying a frame into the slot updates every cell view at once.
        /// </summary>
        private static OpenCVForUnity.Mat[] _BufferedMats;
        private static OpenCVForUnity.Mat[,][] _BufferedRois;
        private static byte[] _CurrentPixelData;

        public static bool Initialized = false;

        public static void Initialize(OpenCVForUnity.Mat warpedMat, DiscoGameBoard gameBoard, int frameBufferLength) {
            _GridMatrix = warpedMat;
            _FrameBufferLength = frameBufferLength;
            // The image width spans gridWidth plus a gutter on each side, so pixels per unit is
            // width / (gridWidth + 2 * gutter). For example, width 660, gridWidth 20 and gutter 1
            // give 30 pixels per unit; cubeUnits 1.5 then gives a 45-pixel cube, a 30-pixel gutter
            // and a step of 75.
            _CubePixels = gameBoard.cubeUnits * _GridMatrix.width() / (gameBoard.gridWidth() + gameBoard.cubeGutter * 2f);
            _GutterPixels = gameBoard.cubeGutter * _GridMatrix.width() / (gameBoard.gridWidth() + gameBoard.cubeGutter * 2f);
            _Step = _CubePixels + _GutterPixels;
            _RoiSize = Mathf.FloorToInt(_CubePixels - _RoiInset);
            _RoiPixelCount = _RoiSize * _RoiSize;
            _RoiTotalDataLength = _RoiPixelCount * _RoiChannelCount;
            // Order matters: InitRoiDataBuffer reads the submats that InitBuffers builds, and the
            // offsets scale by _RoiPixelCount and _RoiSize set above.
            InitMeasuredHues();
            InitBuffers();
            InitRoiDataBuffer();
            ResetBlockColors();
            InitOffsetsFromClassiferData();
            Initialized = true;
        }

        private static void InitMeasuredHues() {
            _MeasuredHues = new byte[_FrameBufferLength][];
            for (int frame = 0; frame < _FrameBufferLength; frame++) {
                _MeasuredHues[frame] = new byte[8];
            }
            _CCTs = new float[_FrameBufferLength];
        }

        private static void InitBuffers() {
            _BufferedRois = new OpenCVForUnity.Mat[13, 13][];
            _BufferedMats = new OpenCVForUnity.Mat[_FrameBufferLength];
            for (int frame = 0; frame < _FrameBufferLength; frame++) {
                // Each slot starts as a copy of the grid, so later copyTo calls into it keep the
                // same size and type and write into the memory the submats view.
                OpenCVForUnity.Mat bufferMat = new OpenCVForUnity.Mat(_GridMatrix.size(), _GridMatrix.type());
                _GridMatrix.copyTo(bufferMat);
                _BufferedMats[frame] = bufferMat;
            }

            OpenCVForUnity.Point origin = new OpenCVForUnity.Point(_GutterPixels, _GutterPixels);
            int roiExtent = _RoiSize - 2 * _RoiInset;
            for (int col = 0; col < 13; col++) {
                for (int row = 0; row < 13; row++) {
                    // Cells start one gutter in and advance by _Step, floored per cell so rounding
                    // does not accumulate. With a step of 75 and a 30-pixel gutter, column 3
                    // starts at x 255.
                    OpenCVForUnity.Point topLeft = new OpenCVForUnity.Point(
                        origin.x + Mathf.FloorToInt(_Step * col) + _RoiInset,
                        origin.y + Mathf.FloorToInt(_Step * row) + _RoiInset);
                    OpenCVForUnity.Rect roiRect = new OpenCVForUnity.Rect(topLeft, new OpenCVForUnity.Size(roiExtent, roiExtent));

                    OpenCVForUnity.Mat[] frameRois = new OpenCVForUnity.Mat[_FrameBufferLength];
                    for (int frame = 0; frame < _FrameBufferLength; frame++) {
                        frameRois[frame] = _BufferedMats[frame].submat(roiRect);
                    }
                    // Image rows run top to bottom, so storing at 12 - row puts grid row 0 at the
                    // bottom of the image.
                    _BufferedRois[col, 12 - row] = frameRois;
                }
            }

            // The blank classifier receives the same frame slots, but with an origin half a gutter
            // in, plus the cell and gutter sizes.
            OriginalBlankClassifier.InitSubmatBuffers(_BufferedMats, new OpenCVForUnity.Point(_GutterPixels * 0.5f, _GutterPixels * 0.5f), _Step, _CubePixels, _GutterPixels);
        }

        private static void InitRoiDataBuffer() {
            _RoiBuffer = new RoiData[13, 13][];
            for (int row = 0; row < 13; row++) {
                for (int col = 0; col < 13; col++) {
                    RoiData[] frameData = new RoiData[_FrameBufferLength];
                    for (int frame = 0; frame < _FrameBufferLength; frame++) {
                        // Each RoiData keeps its own submat and slot index, so its averages
                        // persist between classifications and can be reclassified without reading
                        // pixels again.
                        frameData[frame] = new RoiData(col, row, frame, _BufferedRois[col, row][frame]);
                    }
                    _RoiBuffer[col, row] = frameData;
                }
            }
            _CurrentPixelData = new byte[_RoiTotalDataLength];
            _CurrentHueData = new byte[_RoiPixelCount];
            _CurrentSatData = new byte[_RoiPixelCount];
            _CurrentValData = new byte[_RoiPixelCount];
        }

        public static void ResetBlockColors() {
            for (int row = 0; row < 13; row++) {
                for (int col = 0; col < 13; col++) {
                    BlockColors[col, row] = BlockColor.Blank;
                }
            }
        }

        private static void InitOffsetsFromClassiferData() {
            RoiOffsets offsets = ColorClassifierData.Offsets;
            // Sample windows are stored as fractions of the ROI. With a 45-pixel side (2025
            // pixels), a factor of 0.2 gives index 405.
            _BlankFirstIndex = Mathf.FloorToInt(_RoiPixelCount * offsets.blankFirstIndexFactor);
            _BlankLastIndex = Mathf.FloorToInt(_RoiPixelCount * offsets.blankLastIndexFactor);
            _WhiteFirstIndex = Mathf.FloorToInt(_RoiPixelCount * offsets.whiteFirstIndexFactor);
            _WhiteLastIndex = Mathf.FloorToInt(_RoiPixelCount * offsets.whiteLastIndexFactor);
            _BlankColLow = Mathf.FloorToInt(_RoiSize * offsets.blankColLowFactor);
            _BlankColHigh = Mathf.FloorToInt(_RoiSize * offsets.blankColHighFactor);
            _WhiteColLow = Mathf.FloorToInt(_RoiSize * offsets.whiteColLowFactor);
            _WhiteColHigh = Mathf.FloorToInt(_RoiSize * offsets.whiteColHighFactor);
        }

        /// <summary>
        /// frameIndex must be below the buffer length given to Initialize. The CCT is stored
        /// relative to the minimum CCT in the classifier data.
        /// </summary>
        public static void CopyFrameToBuffer(int frameIndex, float cct) {
            _GridMatrix.copyTo(_BufferedMats[frameIndex]);
            OriginalBlankClassifier.CopyGridBrightnessMapToBuffer(frameIndex);
            _CCTs[frameIndex] = cct - (float)ColorClassifierData.MinCCTFromData;
            // ProcessPass fires on every call; ProcessComplete follows only once a full pass
            // through the buffer has finished.
            CaptureController.Instance.DispatchEvent(CaptureEvent.ProcessPass);
            if (isClassificationComplete(frameIndex)) {
                CaptureController.Instance.DispatchEvent(CaptureEvent.ProcessComplete);
            }
        }

        private static void ProcessBufferedROI(RoiData roiData, int frameIndex) {
            // The ROI is read as interleaved three-channel bytes and split into hue, saturation
            // and value planes of _RoiPixelCount entries each.
            OpenCVForUnity.Utils.copyFromMat<byte>(roiData.roi, _CurrentPixelData);
            for (int pixel = 0, offset = 0; pixel < _RoiPixelCount; pixel++) {
                _CurrentHueData[pixel] = _CurrentPixelData[offset++];
                _CurrentSatData[pixel] = _CurrentPixelData[offset++];
                _CurrentValData[pixel] = _CurrentPixelData[offset++];
            }

            // These counters are shared statics, so they are cleared for each ROI before
            // GetClosestHueIndex adds to them.
            Array.Clear(_HueModeCounts, 0, _HueModeCounts.Length);
            Array.Clear(_HueModeTotals, 0, _HueModeTotals.Length);
            Array.Clear(_HueDistanceTotals, 0, _HueDistanceTotals.Length);

            for (int pixel = 0; pixel < _RoiPixelCount; pixel++) {
                byte val = _CurrentValData[pixel];
                if (val < _HueBrightnessThreshLow || val > _HueBrightnessThreshHigh) {
                    continue;
                }
                // Besides returning the nearest index, GetClosestHueIndex adds this pixel's hue
                // and distance to that index's totals.
                int hueIndex = GetClosestHueIndex(_CurrentHueData[pixel], frameIndex);
                _HueModeCounts[hueIndex]++;
            }

            int finalHueIndex = GetFinalRoiHueIndex();
            // The stored hue is the plain mean of the raw hue values that voted for the winning
            // index.
            byte avgHue = (byte)((float)_HueModeTotals[finalHueIndex] / (float)_HueModeCounts[finalHueIndex]);
            roiData.SetFinalHue(finalHueIndex, avgHue);

            float valTotal = 0f;
            int sampleCount = 0;
            // Value is averaged over the index range, keeping only columns strictly between the
            // low and high bounds. The result feeds the blank test in CalculateBlockColor.
            for (int index = _BlankFirstIndex; index < _BlankLastIndex; index++) {
                int column = index % _RoiSize;
                if (column > _BlankColLow && column < _BlankColHigh) {
                    valTotal += _CurrentValData[index];
                    sampleCount++;
                }
            }
            roiData.avgVal = (byte)(valTotal / sampleCount);

            float satTotal = 0f;
            sampleCount = 0;
            // Saturation is averaged over its own window in the same way, and the result feeds the
            // white test.
            for (int index = _WhiteFirstIndex; index < _WhiteLastIndex; index++) {
                int column = index % _RoiSize;
                if (column > _WhiteColLow && column < _WhiteColHigh) {
                    satTotal += _CurrentSatData[index];
                    sampleCount++;
                }
            }
            roiData.avgSat = (byte)(satTotal / sampleCount);

            roiData.CalculateBlockColor();
        }

        /// <summary>
        /// Picks the index with the most votes. A tie goes to the lower summed distance, and on an
        /// exact tie the later index wins. When no pixel voted, every count is zero, so the loop
        /// ends on index 6.
        /// </summary>
        private static int GetFinalRoiHueIndex() {
            int bestIndex = 0;
            int bestDistance = int.MaxValue;
            int bestCount = 0;
            for (int hueIndex = 0; hueIndex < _HueModeCounts.Length; hueIndex++) {
                int count = _HueModeCounts[hueIndex];
                if (count > bestCount) {
                    bestCount = count;
                    bestDistance = _HueDistanceTotals[hueIndex];
                    bestIndex = hueIndex;
                }
                else if (count == bestCount && _HueDistanceTotals[hueIndex] <= bestDistance) {
                    bestDistance = _HueDistanceTotals[hueIndex];
                    bestIndex = hueIndex;
                }
            }
            return bestIndex;
        }

        /// <summary>
        /// Hue is treated as a circle of 180 steps: a raw gap above 90 becomes 180 minus the gap,
        /// so hue 175 against a reference of 5 gives 10, not 170. Only a strictly smaller distance
        /// replaces the best, so on equal distance the lower index is kept.
        /// </summary>
        public static int GetClosestHueIndex(byte hue, int frameIndex) {
            int minDistance = int.MaxValue;
            int closestIndex = 0;
            byte[] measuredHues = _MeasuredHues[frameIndex];
            for (int hueIndex = 0; hueIndex < measuredHues.Length - 1; hueIndex++) {
                int distance = Mathf.Abs(hue - measuredHues[hueIndex]);
                if (distance > 90) {
                    distance = 180 - distance;
                }
                if (distance < minDistance) {
                    minDistance = distance;
                    closestIndex = hueIndex;
                }
            }
            _HueDistanceTotals[closestIndex] += minDistance;
            _HueModeTotals[closestIndex] += hue;
            return closestIndex;
        }

        /// <summary>
        /// Cells whose color changed are pushed to CaptureController one at a time; the return
        /// value tells whether any cell changed.
        /// </summary>
        public static bool ClassifyAllBlocks(bool processROI, int bufferStartIndex = 0) {
            bool anyChanged = false;
            for (int row = 0; row < 13; row++) {
                for (int col = 0; col < 13; col++) {
                    if (ClassifyBlockAtLocation(col, row, processROI, bufferStartIndex)) {
                        CaptureController.Instance.TryUpdateBlock(col, row, BlockColors[col, row]);
                        anyChanged = true;
                    }
                }
            }
            return anyChanged;
        }

        /// <summary>
        /// blockIndex runs row by row with col fastest, so it equals row * 13 + col and must match
        /// the layout of metaData.blockColors. Blank and white cells keep every pixel, while other
        /// colors drop pixels with value 0 or 255. The arrays are then trimmed to the kept count.
        /// </summary>
        public static void RecordAllRoiData(CapturedFrameMetaData metaData, List<DiscoData.FinalPixelData> pixelDataList, double cct, int frameIndex) {
            int blockIndex = 0;
            for (int row = 0; row < 13; row++) {
                for (int col = 0; col < 13; col++, blockIndex++) {
                    OpenCVForUnity.Utils.copyFromMat<byte>(_BufferedRois[col, row][frameIndex], _CurrentPixelData);
                    byte[] hues = new byte[_RoiPixelCount];
                    byte[] sats = new byte[_RoiPixelCount];
                    byte[] vals = new byte[_RoiPixelCount];
                    BlockColor blockColor = BlockColors[col, row];
                    bool filterBrightness = blockColor != BlockColor.Blank && blockColor != BlockColor.White;

                    int count = 0;
                    for (int offset = 0; offset < _CurrentPixelData.Length; offset += _RoiChannelCount) {
                        if (filterBrightness) {
                            byte val = _CurrentPixelData[offset + 2];
                            if (val < _HueBrightnessThreshLow || val > _HueBrightnessThreshHigh) {
                                continue;
                            }
                        }
                        hues[count] = _CurrentPixelData[offset];
                        sats[count] = _CurrentPixelData[offset + 1];
                        vals[count] = _CurrentPixelData[offset + 2];
                        count++;
                    }

                    Array.Resize(ref hues, count);
                    Array.Resize(ref sats, count);
                    Array.Resize(ref vals, count);

                    pixelDataList.Add(new DiscoData.FinalPixelData(cct, metaData.blockColors[blockIndex], hues, sats, vals));
                }
            }
        }

        /// <summary>
        /// With processROI false, only the stored averages are reclassified, and no pixels are
        /// read. Because the test is &gt;=, a later frame wins a tie: Red, Blue, Red, Blue ends as
        /// Blue. If bufferStartIndex is at or past the buffer length, no frame votes, the previous
        /// color stays and the method returns false.
        /// </summary>
        public static bool ClassifyBlockAtLocation(int col, int row, bool processROI, int bufferStartIndex = 0) {
            BlockColor previousColor = BlockColors[col, row];
            BlockColor modeColor = previousColor;
            Array.Clear(_BlockColorModeCounts, 0, _BlockColorModeCounts.Length);
            RoiData[] roiFrames = _RoiBuffer[col, row];
            int maxCount = 0;
            for (int frame = bufferStartIndex; frame < _FrameBufferLength; frame++) {
                RoiData roiData = roiFrames[frame];
                if (processROI) {
                    ProcessBufferedROI(roiData, frame);
                }
                else {
                    roiData.CalculateBlockColor();
                }
                BlockColor frameColor = roiData.blockColor;
                int count = ++_BlockColorModeCounts[(int)frameColor];
                if (count >= maxCount) {
                    maxCount = count;
                    modeColor = frameColor;
                }
            }
            BlockColors[col, row] = modeColor;
            return previousColor != modeColor;
        }

        /// <summary>
        /// Hands the per-frame reference hue arrays and the CCTs stored by CopyFrameToBuffer to
        /// ColorClassifierData along with the offset, and returns its result.
        /// </summary>
        public static bool SetCCTNotchOffset(int notchIndexOffset) {
            return ColorClassifierData.CalculateHuesFromTemp(_MeasuredHues, _CCTs, notchIndexOffset);
        }

        /// <summary>
        /// A pass counts as finished once the last slot index of
        /// CaptureController.FrameBufferLength has been copied; the start time is taken at slot 0
        /// only before that. Elapsed time must strictly exceed REQ_PROCESS_TIME, so if no time has
        /// passed the flag stays set and the next call reports completion. The flag is then cleared
        /// for the next pass.
        /// </summary>
        private static bool isClassificationComplete(int frameIndex) {
            bool isLastFrame = frameIndex == CaptureController.FrameBufferLength - 1;
            _onePassComplete |= isLastFrame;
            if (!_onePassComplete && frameIndex == 0) {
                _startProcessTime = Time.time;
            }
            float elapsed = Time.time - _startProcessTime;
            bool complete = _onePassComplete && elapsed > REQ_PROCESS_TIME;
            if (complete) {
                _onePassComplete = false;
            }
            return complete;
        }

        /// <summary>
        /// One cell in one frame slot: its submat plus the averages that ProcessBufferedROI stores,
        /// from which CalculateBlockColor derives a color.
        /// </summary>
        public class RoiData {
            public int col;
            public int row;
            public int frameIndex;

            public OpenCVForUnity.Mat roi;
            public byte blankThreshold;
            public int finalHueIndex;
            public byte avgHue;
            public byte avgSat;
            public byte avgVal;

            public BlockColor blockColor;

            public RoiData(int col, int row, int frameIndex, OpenCVForUnity.Mat roi) {
                this.col = col;
                this.row = row;
                this.frameIndex = frameIndex;
                this.roi = roi;
                blankThreshold = 0;
                finalHueIndex = 0;
                avgHue = 0;
                blockColor = BlockColor.Blank;
            }

            public void SetFinalHue(int hueIndex, byte avgHue) {
                finalHueIndex = hueIndex;
                this.avgHue = avgHue;
            }

            /// <summary>
            /// The tests run in order: blank by average value, then white by average saturation
            /// against a per-slot, per-cell threshold, then the hue index cast straight to
            /// BlockColor. Hue indices 0 to 6 must therefore line up with those BlockColor values.
            /// </summary>
            public void CalculateBlockColor() {
                if (OriginalBlankClassifier.ClassifyBlankAtLocation(col, row, frameIndex, avgVal)) {
                    blockColor = BlockColor.Blank;
                    return;
                }
                if (avgSat < ColorClassifierData.Thresholds.GetWhiteSatThreshold(frameIndex, col, row)) {
                    blockColor = BlockColor.White;
                    return;
                }
                blockColor = (BlockColor)(byte)finalHueIndex;
            }
        }
    }
}
