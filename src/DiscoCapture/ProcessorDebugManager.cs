/*
 * A debug overlay manager for image-processing stages. Awake destroys the create button and then
 * this GameObject, so the component does not stay in the scene. When the
 * Conditional("__NEVER_DEFINED__") methods are compiled in, a static map ties each ProcessOp to at
 * most one ProcessorDebugWindow. TryUpdateDisplay sends Mats to the window mapped to an op. Grid
 * verification uses a separate per-frame flow: prepare and clear a square byte buffer, mark line
 * pixels, then copy it into a Mat and show it.
 */
using UnityEngine;
using System.Collections.Generic;
using OpenCVForUnity;
using UnityEngine.UI;

namespace DiscoCapture
{
	public class ProcessorDebugManager : MonoBehaviour
	{
	public static ProcessorDebugManager Instance;

	private static bool _InitComplete = false;

	public RectTransform windowContainer;

	public Button uiButtonCreate;
	public Button uiButtonColors;

	public ColorVisualizer colorVisualizer;

	public GameObject debugWindowPrefab;
	
	private static Dictionary<ProcessOp, ProcessorDebugWindow> _DisplayWindows;

	private static Mat _LineMat;

	private static byte[] _LineData;
	
	private void Awake()
	{
		// The button is destroyed explicitly because it may not sit under this GameObject.
		Destroy(uiButtonCreate.gameObject);

		Destroy(gameObject);
	}

	[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
	private void Start()
	{
	    uiButtonCreate.onClick.AddListener(CreateNewDebugWindow);
		uiButtonColors.onClick.AddListener(CaptureController.Instance.StartClassification);
	}

	[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
	public void UpdateColorDisplay(bool darken = false)
	{
		colorVisualizer.UpdateTexture2D(darken);
	}

		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
   		public void UpdateColorDisplayForBlock(int col, int row)
		{
			colorVisualizer.UpdateBlockInTexture2D(col, row);
		}

		private void CreateNewDebugWindow()
		{
			GameObject instanceObject          = Instantiate(debugWindowPrefab);
			ProcessorDebugWindow processWindow = instanceObject.GetComponent<ProcessorDebugWindow>();

			// The new window goes under the container and is moved last among its siblings so it
			// draws on top. Its scale and position are reset because SetParent keeps world values
			// by default.
			processWindow.selfTransform.SetParent(windowContainer);
			processWindow.selfTransform.SetAsLastSibling();
			processWindow.selfTransform.localScale = Vector3.one;
			processWindow.selfTransform.anchoredPosition = Vector2.zero;
		}

		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		private void OnDestroy()
		{
			if (Instance != null && Instance == this) {
			Instance = null;
			_InitComplete = false;
			
				_DisplayWindows = null;
			}
		}
		
		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		public static void RegisterPreviewDisplay(ProcessOp processOp, ProcessorDebugWindow displayWindow)
		{	
			ProcessorDebugWindow existingWindow = null;

			// Any window already showing this op is closed, which keeps one window per op.
			if (_DisplayWindows.TryGetValue(processOp, out existingWindow)) {
				if (existingWindow != null) {
					existingWindow.Close();
				}
				
				_DisplayWindows.Remove(processOp);
			}

			_DisplayWindows.Remove(displayWindow.currentOp); // remove current instead of just reassigning so we don't orphan windows that still reference their old ops
			
			displayWindow.currentOp = processOp;
			_DisplayWindows[processOp] = displayWindow;
		}

		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		public static void TryUpdateDisplay(ProcessOp processOp, Mat src)
		{
			ProcessorDebugWindow displayWindow = null;

			if (_DisplayWindows.TryGetValue(processOp, out displayWindow)) {
				displayWindow.UpdateDisplay(src);
			}
		}
		
		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		public static void PrepareGridVerificationForCurrentFrame(int matSize)
		{
			// Reallocates only when the size changes. The Mat is square, so checking the width is
			// enough.
			if (_LineMat == null || _LineMat.width() != matSize) {
				_LineMat  = new Mat(matSize, matSize, CvType.CV_8UC1);
				_LineData = new byte[matSize * matSize];
			}

			// Clears the buffer so lines from the previous frame don't remain.
			System.Array.Clear(_LineData, 0, _LineData.Length);
		}

		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		public static void ExtendCurrentLineByOnePixel(int index)
		{
			// A flat index into the square buffer. Since copyToMat fills the Mat row by row, for
			// matSize 100 the pixel at x 3, y 2 is index 203.
			_LineData[index] = 255;
		}

		[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
		public static void TryUpdateVerificationLinesDisplay()
		{
			ProcessorDebugWindow displayWindow = null;

			if (_DisplayWindows.TryGetValue(ProcessOp.GridVerify_LineMat, out displayWindow)) {		
				Utils.copyToMat(_LineData, _LineMat);
				displayWindow.UpdateDisplay(_LineMat);
			}
		}
	}
}
