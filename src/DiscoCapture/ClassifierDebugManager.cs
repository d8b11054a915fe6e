/*
 * A single-instance component that holds debug AnimationCurves for the inspector: one set for
 * colors and one for CCT segment boundaries. Awake keeps the first instance and destroys any later
 * duplicate GameObject. Both setters carry Conditional("__NEVER_DEFINED__"), so calls to them are
 * compiled out unless that symbol is defined.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DiscoCapture
{
	public class ClassifierDebugManager : MonoBehaviour
	{
		public static ClassifierDebugManager Instance;
		
		private bool _InitComplete = false;

#pragma warning disable 0649
		[SerializeField] private AnimationCurve[] _colorCurves;
		[SerializeField] private AnimationCurve _segments;
#pragma warning restore 0649

		private void Awake() 
		{
			if (Instance != null && Instance != this) {
				GameObject.Destroy(gameObject);
				return;
			}
			
			if (_InitComplete) {
				return;
			}
			
			Instance = this;
			_InitComplete = true;
		}

		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		public void SetColorCurves(AnimationCurve[] curves)
		{
			_colorCurves = curves;
		}

		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		public void SetSegmentCurve(List<ColorClassifierData.CurveSegment> curveSegments)
		{
			int numSegments = curveSegments.Count;
			
			// One key per segment's minCCT, plus a final key at the last segment's maxCCT, all at
			// value 0. For example, three segments give four keys. An empty list leaves a single
			// default key.
			Keyframe[] keyFrames = new Keyframe[numSegments + 1];
			
			for (int index = 0; index < numSegments; index++) {
				keyFrames[index] = new Keyframe (curveSegments [index].minCCT, 0f);

				if (index == numSegments - 1) {
					keyFrames[numSegments] = new Keyframe (curveSegments [index].maxCCT, 0f);
				}
			}

			_segments = new AnimationCurve(keyFrames);
		}
	}
}
