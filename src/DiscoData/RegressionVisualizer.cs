/*
 * Plots the per-colour regression data as world-space points and AnimationCurves. It loads the
 * latest colour dataset JSON from persistent storage, falling back to ColorClassifierData's copy,
 * and corrects hue wraparound. It then builds one ChannelData per block colour and scales CCT and
 * channel values so each data range spans 60 world units. InitializeData's order matters: scaling
 * reads the loaded data and the built channel arrays, and plotting reads both scales.
 */
using System;
using System.IO;
using DiscoCapture;
using UnityEngine;

namespace DiscoData
{
    public class RegressionVisualizer : MonoBehaviour
    {
        public AnimationCurve[] colorCurves = new AnimationCurve[8]; 
        public Color[] colorLookup = new Color[8];
        public GraphPoint pointPrefab;
        public GraphPoint medianPointPrefab;
        static double Deg2Rad;
        static double Rad2Deg;
        private CaptureServerData _serverData;
        public ColorClassifierData.ChannelData[] allColorsChannelData; 
        static double _CCTScale;
        static double _HueScale;
        /// <summary>
        /// This is the world-unit span that the full CCT range is scaled to, and _HueSpan does the
        /// same for the channel values.
        /// </summary>
        private static double _CCTSpan = 60;
        private static double _HueSpan = 60;

        private void Awake()
        {
            Deg2Rad = Math.PI / 180d;
            Rad2Deg = 180d / Math.PI;
        }

        private void Start()
        {
            InitializeData();
        }

        private void InitializeData()
        {
            LoadDatasetFromDisk();
            ConvertDataToRectangularCoordinates();
            SetUpGraphScaling();
            PlotAllData();
        }

        private void LoadDatasetFromDisk()
        {
            string json = string.Empty;
            // When the file is missing, the bundled copy the classifier falls back to is plotted.
            if (!TryGettingLatestColorDataFromDisk(out json))
                json = ColorClassifierData.GetDatasetJsonFromDisk();
            _serverData = JsonUtility.FromJson<CaptureServerData>(json);
            _serverData.CorrectHueAngleWraparound();
            var cctSpan = _serverData.maxCCT - _serverData.minCCT;
            // Values are multiplied, not shifted by the minimum. With CCT from 2000 to 8000 K the
            // scale is 0.01, so 2000 K plots at x = 20 and 5000 K at x = 50.
            _CCTScale = _CCTSpan / cctSpan;
        }

        bool TryGettingLatestColorDataFromDisk(out string json)
        {
            var savePath = Application.persistentDataPath + "/LatestColorData.json";
            if (!File.Exists(savePath))
            {
                json = string.Empty;
                return false;
            }

            json = File.ReadAllText(savePath);
            return true;
        }

        private void ConvertDataToRectangularCoordinates()
        {
            allColorsChannelData = new ColorClassifierData.ChannelData[8];

            allColorsChannelData[(int)BlockColor.Red] = new ColorClassifierData.ChannelData(_serverData.red.cctVals, _serverData.red.channelVals);
            allColorsChannelData[(int)BlockColor.Orange] = new ColorClassifierData.ChannelData(_serverData.orange.cctVals, _serverData.orange.channelVals) ;
            allColorsChannelData[(int)BlockColor.Yellow] = new ColorClassifierData.ChannelData(_serverData.yellow.cctVals, _serverData.yellow.channelVals) ;
            allColorsChannelData[(int)BlockColor.Green] = new ColorClassifierData.ChannelData(_serverData.green.cctVals, _serverData.green.channelVals) ;
            allColorsChannelData[(int)BlockColor.Blue] = new ColorClassifierData.ChannelData(_serverData.blue.cctVals, _serverData.blue.channelVals) ;
            allColorsChannelData[(int)BlockColor.Purple] = new ColorClassifierData.ChannelData(_serverData.purple.cctVals, _serverData.purple.channelVals) ;
            allColorsChannelData[(int)BlockColor.Pink] = new ColorClassifierData.ChannelData(_serverData.pink.cctVals, _serverData.pink.channelVals) ;
            allColorsChannelData[(int)BlockColor.White] = new ColorClassifierData.ChannelData(_serverData.white.cctVals, _serverData.white.channelVals) ;

         }

        /// <summary>
        /// Takes the minimum and maximum over the y values of every colour together. All eight
        /// colours share one vertical scale this way, so their curves can be compared on the same
        /// axes.
        /// </summary>
        private void SetUpGraphScaling()
        {
            var min = 1000000d;
            var max = -1000000d;

            for (int i = 0; i < allColorsChannelData.Length; ++i)
            {
                var yValues = allColorsChannelData[i].yVals;
                for (int j = 0; j < yValues.Length; ++j)
                {
                    if (yValues[j] < min) min = yValues[j];
                    if (yValues[j] > max) max = yValues[j];
                }
            }
            var span = max - min;
            _HueScale = _HueSpan / span;
        }

        private void PlotAllData()
        {
            // The loop index is cast to BlockColor, so it relies on allColorsChannelData having a
            // filled slot for each index below colorCurves.Length.
            for (int i = 0; i < colorCurves.Length; i++)
            {
                PlotDataForBlockColor((BlockColor)i);
            }
        }

        void PlotDataForBlockColor(BlockColor blockColor)
        {
            var dataArray = allColorsChannelData[(int) blockColor];
            int numDataPoints = dataArray.xVals.Length;
            var keyFrames = new Keyframe[numDataPoints];

            for (int i = 0; i < numDataPoints; ++i)
            {
                var x = dataArray.xVals[i] * _CCTScale;
                var y = dataArray.yVals[i] * _HueScale;

                keyFrames[i] = new Keyframe((float)x, (float)y);
                // One marker is spawned per data point, tinted by the colour's lookup entry. Each
                // call adds new markers, so replotting stacks them.
                var newMedianPoint = Instantiate(medianPointPrefab);
                newMedianPoint.spriteRenderer.color = colorLookup[(int) blockColor];
                newMedianPoint.selfTransform.position = new Vector3((float) x, (float) y, 0);
            }

            // The curve uses scaled CCT as time and the scaled channel value as its value, and it
            // replaces any curve already in that slot.
            colorCurves[(int) blockColor] = new AnimationCurve(keyFrames);
        }
    }
}
