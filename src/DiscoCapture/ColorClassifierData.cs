using UnityEngine;


using System;
using System.Collections.Generic;
using System.IO;

namespace DiscoCapture
{
	/// <summary>
	/// Loads colour calibration data once, builds one CCT-to-hue curve per block colour, and merges
	/// CCT slices into notches that every curve can tell apart.
	/// </summary>
	public static class ColorClassifierData
	{
		/// <summary>
		/// A CCT interval in scaled graph units plus the largest hue change any colour curve makes
		/// across it.
		/// </summary>
		[Serializable]
		public class CurveSegment : IEquatable<CurveSegment>
		{
			public float minCCT, maxCCT;
			public float totalHueDistanceScaled;
			public static readonly float MaxHueDistance = 1.25f;

			/// <summary>
			/// Set from MaxHueDistance times the hue scale in InitializeNotchesForCCT, so it stays
			/// zero until calibration data is processed.
			/// </summary>
			public static float MaxHueDistanceScaled;


			public CurveSegment(float minCCT, float maxCCT, float hueDistance)
			{
				this.minCCT = minCCT;
				this.maxCCT = maxCCT;
				this.totalHueDistanceScaled = hueDistance;
			}

			/// <summary>
			/// Strictly less than the limit, while Combine only rejects sums above it, so a sum
			/// exactly at the limit is refused here but Combine would accept it.
			/// </summary>
			public static bool IsMergable(CurveSegment segment1, CurveSegment segment2)
			{
				return (segment1.totalHueDistanceScaled + segment2.totalHueDistanceScaled) < MaxHueDistanceScaled;
			}

			public static CurveSegment Combine(CurveSegment segment1, CurveSegment segment2)
			{
				// Combining a segment with itself would double its hue distance, so it yields null
				// instead.
				if((object)segment1 == (object)segment2)
					return null;

				float totalHueDistance = segment1.totalHueDistanceScaled + segment2.totalHueDistanceScaled;
				if(totalHueDistance > MaxHueDistanceScaled)
					return null;

				// The segments must touch end to end in either order; otherwise merging would
				// cover CCTs in neither.
				if(!Mathf.Approximately(segment1.maxCCT, segment2.minCCT) && !Mathf.Approximately(segment1.minCCT, segment2.maxCCT))
					return null;

				return new CurveSegment(Mathf.Min(segment1.minCCT, segment2.minCCT), Mathf.Max(segment1.maxCCT, segment2.maxCCT), segment1.totalHueDistanceScaled + segment2.totalHueDistanceScaled);
			}

			//Object override
			public override bool Equals(System.Object obj)
			{
				// If parameter is null return false.
				if (obj == null || !(obj is CurveSegment))
				{
					return false;
				}
				
				// If parameter cannot be cast to CurveSegment return false.
				CurveSegment p = obj as CurveSegment;
				
				// Return true if the fields match:
				return Equals(p);
			}

			//Interface implementation
			public bool Equals(CurveSegment other)
			{
				// Only the start is compared, so two segments starting at the same CCT count as
				// equal whatever their extent; List.IndexOf and Remove rely on this.
				return Mathf.Approximately(minCCT, other.minCCT);
			}

			public override string ToString()
			{
				return string.Format("minCCT: {0:0.000000}, maxCCT: {1:0.000000}, totalHueDistanceScaled: {2:0.000000}", minCCT, maxCCT, totalHueDistanceScaled);
			}
		}

		private static bool _InitComplete;
		private static bool _ConvertFromPolarToRectangular;
		public static int CurrentMinCCTNotchIndex, CurrentMaxCCTNotchIndex;
		public static string LatestServerDataFileName = "LatestColorData.json"; 
		private static string _StreamingAssetsRelativePath = "ColorData";
		private static string _StreamingAssetsFileName = "LatestColorData.json";
		private static AnimationCurve[] _ColorCurves;
		private static CaptureServerData _ServerData;
		public static ThresholdLUT Thresholds;
		public static RoiOffsets Offsets;

		/// <summary>
		/// One colour's calibration points: x is CCT and y is the channel value, or their
		/// rectangular form when conversion is on.
		/// </summary>
		public struct ChannelData
		{
			public double[] xVals, yVals;

			public ChannelData(double[] rVals, double[] tVals)
			{
				// Mismatched lengths leave both arrays null, so later reads of Length on this
				// colour will throw.
				if(rVals.Length != tVals.Length)
				{
					xVals = null;
					yVals = null;
					return;
				}

				// Conversion is off unless the flag is set, so the raw values pass through as they
				// are.
				if(!_ConvertFromPolarToRectangular)
				{
					xVals = rVals;
					yVals = tVals;
					return;
				}

				int count = rVals.Length;
				xVals = new double[count];
				yVals = new double[count];

				// Each angle is in degrees; for example r = 2 at 90 degrees gives x = 0, y = 2.
				double deg2RadFactor = Math.PI/180.0;

				for(int i = 0; i < count; ++i)
				{
					double r = rVals[i];
					double th = tVals[i];
					th *= deg2RadFactor;
					xVals[i] = r * Math.Cos(th);
					yVals[i] = r * Math.Sin(th);
				}
			}
		}
		
		private static ChannelData[] _AllColorsChannelData;




		/// <summary>
		/// Both axes are rescaled to a 0..20 graph so CCT and hue distances are comparable when
		/// merging segments.
		/// </summary>
		private static double _CCTSpan = 20.0;
		private static double _HueSpan = 20.0;
		private static double _CCTScale, _HueScale;
		public static double OriginalCCTSpan;
		public static double MinCCTFromData, MaxCCTFromData;



		public static float[] NotchedCCTs;
		public static float[] FinalCCTs;



		public static void Initialize()
		{
			// Later calls are no-ops, so reloading data needs SetServerDataFromJSON directly.
			if(_InitComplete)
				return;

			string datasetJSON = GetDatasetJsonFromDisk();
			SetServerDataFromJSON(datasetJSON);

			//thresholds
			if(_ServerData.thresholds == null || !_ServerData.thresholds.initializedFromServer)
			{
				Thresholds = new ThresholdLUT();
				Thresholds.InitDefaultThresholds();
			}
			else
			{
				Thresholds = _ServerData.thresholds;
				Thresholds.InitServerThresholds();
			}

			//offsets
			if(_ServerData.offsets == null || !_ServerData.offsets.initializedFromServer)
			{
				// Defaults are written back into the server data so Offsets and the stored data
				// share one object.
				_ServerData.offsets = new RoiOffsets();
				Offsets = _ServerData.offsets;
			}
			else
			{
				Offsets = _ServerData.offsets;
			}

			_InitComplete = true;
		}

		private static void SetUpColorCurves()
		{
			_ColorCurves = new AnimationCurve[8];
			for(int i = 0; i < _ColorCurves.Length; ++i)
			{
				// Curve index equals the BlockColor byte value, matching the order filled in
				// ConvertDataToRectangularCoordinates.
				SetUpCurveForBlockColor((BlockColor)((byte)i));
			}
		}

		private static void SetUpCurveForBlockColor(BlockColor blockColor)
		{
			ChannelData colorChannelData = _AllColorsChannelData[(byte)blockColor];
			int crtKeyFrame = colorChannelData.xVals.Length;
			Keyframe[] keyFrames = new Keyframe[crtKeyFrame];
			for(int i = 0; i < crtKeyFrame; ++i)
			{
				// Taken relative to minCCT, so 20 / span maps minCCT..maxCCT onto 0..20.
				double x = (colorChannelData.xVals[i] - MinCCTFromData) * _CCTScale;
				double y = colorChannelData.yVals[i] * _HueScale;
				keyFrames[i] = new Keyframe((float)x, (float)y);
			}

			_ColorCurves[(byte)blockColor] = new AnimationCurve(keyFrames);
		}

		/// <summary>
		/// The persisted latest file wins; the bundled copy is the fallback. If both fail the
		/// result is empty or null.
		/// </summary>
		public static string GetDatasetJsonFromDisk()
		{
			string json = string.Empty;
			//first try to get it from persistentDataDirectory
			if(!TryGettingLatestColorDataFromDisk(out json))
			{
				//else try to get from the app data (/Assets/StreamingAssets)
				TryGettingColorDataFromStreamingAssets(out json);
			}

			return json;
		}

		private static bool TryGettingLatestColorDataFromDisk(out string json)
		{
			string datasetColorMatchPath = Application.persistentDataPath + "/" + LatestServerDataFileName;
			if(!File.Exists(datasetColorMatchPath))
			{
				json = string.Empty;
				return false;
			}

			json = File.ReadAllText(datasetColorMatchPath);
			return true;
		}

		private static bool TryGettingColorDataFromStreamingAssets(out string json)
		{
			string datasetColorMatchPath = Application.streamingAssetsPath + "/" + _StreamingAssetsRelativePath + "/" + _StreamingAssetsFileName;
			
			if(Application.platform == RuntimePlatform.Android)
			{
				// On Android, streaming assets sit inside the package and cannot be read with
				// File, so WWW is used; this busy-waits on the calling thread.
				WWW reader = new WWW(datasetColorMatchPath);
				while(!reader.isDone)
				{
				}
				
				if(reader.error != null)
				{
					json = null;
					return false;
				}
				
				json = reader.text;
				
				return true;
			}
			else
			{
				if(!File.Exists(datasetColorMatchPath))
				{
					json = string.Empty;
					return false;
				}

				json = File.ReadAllText(datasetColorMatchPath);
				return true;
			}
		}

		public static void SetServerDataFromJSON(string json)
		{
			_ServerData = JsonUtility.FromJson<CaptureServerData>(json);
			ProcessServerData();
		}



		/// <summary>
		/// Order matters: hue wraparound must be fixed before conversion, and the scales must exist
		/// before curves and notches are built.
		/// </summary>
		private static void ProcessServerData()
		{
			//remove seam and wraparound artifcacts from hue data
			_ServerData.CorrectHueAngleWraparound();

			//convert values to rectangular coords
			ConvertDataToRectangularCoordinates();

			//need to init graph scaling before computing output histogram buffer...
			SetUpGraphScaling();

			//set up the bezier curves that map CCT <-> Color
			SetUpColorCurves();

			//compute notches for output histogram buffer
			InitializeNotchesForCCT();
		}

		private static void ConvertDataToRectangularCoordinates()
		{
			_AllColorsChannelData = new ChannelData[8];
			_AllColorsChannelData[0] = new ChannelData(_ServerData.red.cctVals, _ServerData.red.channelVals);
			_AllColorsChannelData[1] = new ChannelData(_ServerData.orange.cctVals, _ServerData.orange.channelVals);
			_AllColorsChannelData[2] = new ChannelData(_ServerData.yellow.cctVals, _ServerData.yellow.channelVals);
			_AllColorsChannelData[3] = new ChannelData(_ServerData.green.cctVals, _ServerData.green.channelVals);
			_AllColorsChannelData[4] = new ChannelData(_ServerData.blue.cctVals, _ServerData.blue.channelVals);
			_AllColorsChannelData[5] = new ChannelData(_ServerData.purple.cctVals, _ServerData.purple.channelVals);
			_AllColorsChannelData[6] = new ChannelData(_ServerData.pink.cctVals, _ServerData.pink.channelVals);
			_AllColorsChannelData[7] = new ChannelData(_ServerData.white.cctVals, _ServerData.white.channelVals);
		}

		private static void SetUpGraphScaling()
		{
			// Sentinels assume all values lie within plus or minus one million.
			double minYGraphVal = 1000000.0;
			double maxYGraphVal = -1000000.0;
			for(int iChannelData = 0; iChannelData < _AllColorsChannelData.Length; ++iChannelData)
			{
				double[] colorChannelYVals = _AllColorsChannelData[iChannelData].yVals;
				for(int i = 0; i < colorChannelYVals.Length; ++i)
				{
					if(_AllColorsChannelData[iChannelData].yVals[i] < minYGraphVal)
						minYGraphVal = _AllColorsChannelData[iChannelData].yVals[i];
					if(_AllColorsChannelData[iChannelData].yVals[i] > maxYGraphVal)
						maxYGraphVal = _AllColorsChannelData[iChannelData].yVals[i];
				}
			}

			//calculate graph Scale Factors
			double hueSpan = maxYGraphVal - minYGraphVal;

			// If every hue value is equal, hueSpan is zero and the scale becomes infinite.
			_HueScale = _HueSpan / hueSpan;

			OriginalCCTSpan = _ServerData.maxCCT - _ServerData.minCCT;
			_CCTScale = _CCTSpan / OriginalCCTSpan;
			MinCCTFromData = _ServerData.minCCT;
			MaxCCTFromData = _ServerData.maxCCT;
		}

		private static void InitializeNotchesForCCT()
		{
			//init max possible totalhuedistance for segment combos
			//since each segment is 1/Nth of the entire CCT range, we get N segments
			//and if we want each possible combo of "N" segments (i.e. no gaps allowed) as our total notch values
			//then we have N notches total...
			//and we're mapping these N notches to an output buffer the same size as incoming 
			//so outputBufferLength == notchedCCTResLength
			CurveSegment.MaxHueDistanceScaled = (float)(CurveSegment.MaxHueDistance * _HueScale);

			//we must sample the sharpest regions of the curve more than the others in order to gaurantee one-to-one correspondance between hue and CCT
			CurveSegment[] slopeSegments = CreateSlopeSegments(1000);
			//we need to verify that the combinations of sloped segments do not create a combined segment with too large a total hue delta
			//these combined segments are the valid regions of CCT that our algorithm can differentiate between
			//the goal would be to select the middle of these combined segments as the resulting CCT value
			//so use the notches as a LUT when processing the image...
			//no interpolation until AFTER image post-processing
			InitializeSegmentIntervals(slopeSegments);
		}

		private static CurveSegment[] CreateSlopeSegments(int numSegments)
		{
			CurveSegment[] segments = new CurveSegment[numSegments];
			// 1000 slices of the 0..20 graph give 0.02 units each.
			float segmentLen = (float)(_CCTSpan / numSegments);
			for(int i = 0; i < numSegments; ++i)
			{
				float cctMin = i * segmentLen;
				float cctMax = cctMin + segmentLen;
				float maxHueSlope = 0.0f; 

				for(int iCurve = 0; iCurve < _ColorCurves.Length; ++iCurve)
				{
					AnimationCurve crtCurve = _ColorCurves[iCurve];
					float hueMin = crtCurve.Evaluate(cctMin);
					float hueMax = crtCurve.Evaluate(cctMax);

					// Each slice is charged with the steepest curve in it, so merged notches stay
					// distinguishable for every colour. The curves already hold hues times the hue
					// scale, the units of MaxHueDistanceScaled.
					float delta = Mathf.Abs(hueMax - hueMin);
					if(delta > maxHueSlope)
						maxHueSlope = delta;
				}

				segments[i] = new CurveSegment(cctMin, cctMax, maxHueSlope);
			}

			return segments;
		}

		private static void InitializeSegmentIntervals(CurveSegment[] originalSegments)
		{
			List<CurveSegment> slopeSegments = new List<CurveSegment>(originalSegments);
			List<CurveSegment> currentMergedSegments = new List<CurveSegment>(slopeSegments);

			int tempSlopesCount = 0;
			bool slopesChanged = false;
			do
			{
				tempSlopesCount = currentMergedSegments.Count;
				// Re-sorted every pass so the segment with the smallest hue change is tried first.
				slopeSegments.Sort(delegate(CurveSegment x, CurveSegment y) 
				                   { 
					float dif = x.totalHueDistanceScaled - y.totalHueDistanceScaled;
					if(dif != 0.0f) 
						return (int)Mathf.Sign(dif);

					return 0;
				});

				slopesChanged = false;
				// At most one merge happens per pass; the loop repeats until no segment can merge
				// with a neighbour.
				for(int s = 0; s < tempSlopesCount - 1 && !slopesChanged; ++s)
				{
					CurveSegment smallestSegment = slopeSegments[s];
					int iSmallestSegment = currentMergedSegments.IndexOf(smallestSegment);
					
					int neighborIndex = -1;
					CurveSegment bestNeighbor = GetMergableNeighbor(currentMergedSegments, iSmallestSegment, out neighborIndex);
					if(bestNeighbor == null)
						continue;
					
					CurveSegment combined = CurveSegment.Combine(smallestSegment, bestNeighbor);
					
					int lowerIndex = Mathf.Min(iSmallestSegment, neighborIndex);
					int higherIndex = Mathf.Max(iSmallestSegment, neighborIndex);
					
					// The merged segment replaces the lower index so currentMergedSegments stays
					// ordered by CCT.
					currentMergedSegments[lowerIndex] = combined;
					currentMergedSegments.RemoveAt(higherIndex);
					slopeSegments.Remove(smallestSegment);
					slopeSegments.Remove(bestNeighbor);
					slopeSegments.Add(combined);
					
					slopesChanged = true;
				}
			}
			while(slopesChanged);

			//init notched ccts from final intervals
			InitNotchedCCTs(currentMergedSegments);
		}

		private static void InitNotchedCCTs(List<CurveSegment> segments)
		{
			int count = segments.Count;
			NotchedCCTs = new float[count];
			FinalCCTs = new float[CaptureController.FrameBufferLength];


			for(int i = 0; i < count; ++i)
			{
				CurveSegment crtSegment = segments[i];
				// Each notch is the midpoint of its merged interval, e.g. 4.0..4.5 gives 4.25.
				NotchedCCTs[i] = (crtSegment.minCCT + crtSegment.maxCCT) * 0.5f;
			}
		}

		private static CurveSegment GetMergableNeighbor(List<CurveSegment> neighbors, int startingIndex, out int neighborIndex)
		{
			neighborIndex = -1;
			int count = neighbors.Count;
			CurveSegment smallestSegment = neighbors[startingIndex];
			CurveSegment smallestSegNeighbor = null;
			bool isBestNeighbor = false;
			//check right neighbor
			if(startingIndex < count - 1)
			{
				neighborIndex = startingIndex + 1;
				smallestSegNeighbor = neighbors[neighborIndex];
				isBestNeighbor = CurveSegment.IsMergable(smallestSegment, smallestSegNeighbor);
			}
			
			if(isBestNeighbor)
				return smallestSegNeighbor;
			
			//check left neighbor
			if(startingIndex > 0)
			{
				neighborIndex = startingIndex - 1;
				smallestSegNeighbor = neighbors[neighborIndex];
				isBestNeighbor = CurveSegment.IsMergable(smallestSegment, smallestSegNeighbor);
			}
			
			if(isBestNeighbor)
				return smallestSegNeighbor;

			return null;
		}

		public static bool CalculateHuesFromTemp(byte[][] hues, float[] CCTs, int notchIndexOffset)
		{
			CurrentMaxCCTNotchIndex = -100000;
			CurrentMinCCTNotchIndex = 100000;

			bool hitEdge = true;
			for(int iCCT = 0; iCCT < CaptureController.FrameBufferLength; ++iCCT)
			{
				float cct = CCTs[iCCT];
				// The CCTs arrive relative to MinCCTFromData (ColorClassifier stores them so), so
				// they are only scaled here, while FinalCCTs adds the minimum back below.
				float notchSearchValue = (float)(cct * _CCTScale);
				// Starting at the full span means an input farther than 20 units from every notch
				// falls back to notch 0.
				float distance = (float)_CCTSpan;

				int bestNotchIndex = 0;
				for(int i = 0; i < NotchedCCTs.Length; ++i)
				{
					float notch = NotchedCCTs[i];
					float crtDist = Mathf.Abs(notch - notchSearchValue);
					if(crtDist < distance)
					{
						distance = crtDist;
						bestNotchIndex = i;
					}
				}

				//just testing, for visualizing purposes
				if(bestNotchIndex > CurrentMaxCCTNotchIndex)
					CurrentMaxCCTNotchIndex = bestNotchIndex;
				if(bestNotchIndex < CurrentMinCCTNotchIndex)
					CurrentMinCCTNotchIndex = bestNotchIndex;

				// The offset shifts the chosen notch, clamped so it never leaves the notch array.
				bestNotchIndex = Mathf.Clamp(bestNotchIndex + notchIndexOffset, 0, NotchedCCTs.Length - 1);
				// True only if every frame's notch landed on the first or last notch.
				hitEdge &= (bestNotchIndex == 0 || bestNotchIndex == NotchedCCTs.Length - 1);

				notchSearchValue = NotchedCCTs[bestNotchIndex];
				FinalCCTs[iCCT] = (float)((notchSearchValue / _CCTScale) + MinCCTFromData);
				
				//the pixel values for the LED will be stored in column-major form in "hues" (columns are color components)
				byte[] crtColumn = hues[iCCT];
				for(int iChannel = 0; iChannel < 8; ++iChannel)
				{
					//scale value backward and we'll get the approximation of the graph we're working on, so map ccts to hues
					float huePreScale = (float)(_ColorCurves[iChannel].Evaluate(notchSearchValue) / _HueScale);
					//finally, wrap the angle into [0, 360] and halve it for the byte hue range
					if(huePreScale < 0.0f)
					{
						// A single add or subtract assumes the hue is within one turn of the
						// 0..360 range.
						huePreScale += 360.0f;
					}
					else if(huePreScale > 360.0f)
					{
						huePreScale -= 360.0f;
					}
					
					// Halving fits 0..360 into a byte, the 0..180 hue range used by OpenCV, e.g.
					// 300 degrees becomes 150.
					huePreScale *= 0.5f;
					crtColumn[iChannel] = (byte)(Mathf.RoundToInt(huePreScale));
				}
			}

			return hitEdge;
		}
	}
}
