/*
 * Finds a representative hue for a pixel region as a circular median. Pixels whose value lies
 * outside the given band are skipped. Each remaining byte hue becomes a point on the unit circle,
 * stored as integer cosine and sine in two shared static buffers. The middle entry of each sorted
 * buffer gives a point whose angle is the result. Because the buffers are shared, results depend
 * on no other call writing them at the same time.
 */
using UnityEngine;

using System;

namespace DiscoCapture
{
	public static class ColorUtils
	{
		/// <summary>
		/// Returned by GetMedianHueAngle when fewer than two pixels pass the value band; it is
		/// outside the 0..180 result range, so callers must test for it.
		/// </summary>
		public static readonly int Error = -999;
		private static int _RoiPixelCount;

		/// <summary>
		/// Grows the sort buffers when the ROI holds more than 324 pixels; GetMedianHueAngle calls
		/// it.
		/// </summary>
		private static void ResizeUtilBuffers(int roiPixelCount)
		{
			_RoiPixelCount = roiPixelCount;
			Array.Resize<int>(ref _SortedHuesX, _RoiPixelCount);
			Array.Resize<int>(ref _SortedHuesY, _RoiPixelCount);
		}

		/// <summary>
		/// Only the first sortedIndex entries written by the current call are meaningful; the
		/// buffers only ever grow.
		/// </summary>
		private static int[] _SortedHuesX = new int[324];
		private static int[] _SortedHuesY = new int[324];
		
		//circular stats - saves us from having to precalc the sin/cos of our values too!
		
		public static float GetMedianHueAngle(byte[] hues, byte[] vals, int lowValThresh, int highValThresh, int reductionFactor = 1)
		{		
			int val = 0;
			float angleRads = 0.0f;
			int cnt = hues.Length;
			int sortedIndex = 0;
			if(cnt > _SortedHuesX.Length)
				ResizeUtilBuffers(cnt);

			if(reductionFactor == 1)
			{
				for(int i = 0; i < cnt; ++i)
				{
					val = vals[i];
					if(val < lowValThresh || val > highValThresh)
						continue;

					// Byte hues use half-degrees, so doubling restores a full circle: hue 90
					// becomes 180 degrees, stored as cos -10000 and sin 0.
					angleRads = hues[i] * 2 * Mathf.Deg2Rad;
					_SortedHuesX[sortedIndex] = (int)(Mathf.Cos(angleRads) * 10000.0f);
					_SortedHuesY[sortedIndex] = (int)(Mathf.Sin(angleRads) * 10000.0f);
					sortedIndex++;
				}
			}
			else
			{
				for(int i = 0; i < cnt; ++i)
				{
					// With reductionFactor 2 only pixels 0, 2, 4 and so on are sampled.
					if(i % reductionFactor != 0)
						continue;

					val = vals[i];
					if(val < lowValThresh || val > highValThresh)
						continue;
					
					angleRads = hues[i] * 2 * Mathf.Deg2Rad;
					_SortedHuesX[sortedIndex] = (int)(Mathf.Cos(angleRads) * 10000.0f);
					_SortedHuesY[sortedIndex] = (int)(Mathf.Sin(angleRads) * 10000.0f);
					sortedIndex++;			
				}
			}

			if(sortedIndex < 2)
			{
				return Error;
			}

			// The two components are sorted independently, so median x and median y may come from
			// different pixels. Taking medians on the circle avoids the jump where hue wraps from
			// 179 back to 0.
			Array.Sort<int>(_SortedHuesX, 0, sortedIndex);
			Array.Sort<int>(_SortedHuesY, 0, sortedIndex);

			//calculate median x and y var
			int midIndex = Mathf.FloorToInt(sortedIndex * 0.5f);
			float medianCosX = 0.0f, medianSinY = 0.0f;
			if(sortedIndex % 2 != 0)
			{
				medianCosX = _SortedHuesX[midIndex];
				medianSinY = _SortedHuesY[midIndex];
			}
			else
			{
				medianCosX = (_SortedHuesX[midIndex] + _SortedHuesX[midIndex - 1]) * 0.5f;
				medianSinY = (_SortedHuesY[midIndex] + _SortedHuesY[midIndex - 1]) * 0.5f;
			}


			medianCosX *= 0.0001f;
			medianSinY *= 0.0001f;
			float angleForOutput = Mathf.Atan2(medianSinY, medianCosX) * Mathf.Rad2Deg * 0.5f;//divide by 2 here because we multiplied by 2 earlier..
			// Atan2 gives -180..180, halved to -90..90. For example, medians (0, -1) give -90,
			// halved to -45, then 135 after adding 180.
			if(angleForOutput < 0.0f)
				angleForOutput += 180.0f;

			return angleForOutput;
		}
	}

}
