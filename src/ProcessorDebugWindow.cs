/*
 * A floating debug window that shows an OpenCV Mat in a RawImage. It can be dragged, clicked to
 * close and scaled with plus and minus buttons, and it has a dropdown of ProcessOp names.
 * UpdateDisplay reuses its texture and color buffer until the Mat size changes, then resizes the
 * window to match and rebuilds both. OnDestroy removes the dropdown listener and destroys the
 * texture. ProcessorDebugManager closes windows through Close and switches their currentOp.
 */
using UnityEngine;
using System.Collections.Generic;
using DiscoCapture;
using OpenCVForUnity;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProcessorDebugWindow : MonoBehaviour, 
	IBeginDragHandler, 
	IDragHandler, 
	IEndDragHandler,
	IPointerClickHandler
{	
	/// <summary>
	/// Built once from the ProcessOp names and shared by every window, so dropdown index i is the
	/// i-th enum name.
	/// </summary>
	public static List<string> DropdownOptions;

	public RectTransform    selfTransform;

    public RawImage 		uiDisplayImage;
    public Dropdown         uiDropdown;
    public Button           uiButtonAdd;
    public Button           uiButtonSubtract;

	private Texture2D 		_displayTexture;
	private Color32[] 		_colorBuffer;
	
	public ProcessOp currentOp;
	
    private bool            _isDragging;

	private void Awake()
    {
        selfTransform = GetComponent<RectTransform>();
    }

    private void Start()
    {
        if (DropdownOptions == null) {
            DropdownOptions = new List<string>(System.Enum.GetNames(typeof(ProcessOp)));
        }

        // Clears the prefab's own options first so the names are not added twice.
        uiDropdown.options.Clear();
        uiDropdown.AddOptions(DropdownOptions);

        uiDropdown.onValueChanged.AddListener(SetProcessor);

        uiButtonAdd.onClick.AddListener(ScaleUp);
        uiButtonSubtract.onClick.AddListener(ScaleDown);
    }
	
	private void ScaleUp() 
	{
		float currentScale = selfTransform.localScale.x;
		// Uses the x scale as the current value and applies it to all three axes, so the scale
		// stays uniform.
		selfTransform.localScale = new Vector3(currentScale + .1f, currentScale + .1f, currentScale + .1f);
	}
	
	private void ScaleDown() 
	{
		float currentScale = selfTransform.localScale.x;
		selfTransform.localScale = new Vector3(currentScale - .1f, currentScale - .1f, currentScale - .1f);
	}

    public void UpdateDisplay(Mat displayMat)
    {
		Size matSize = displayMat.size();

		int displayMatWidth = (int)matSize.width;
		int displayMatHeight = (int)matSize.height;

		// Resizing sets one UI unit per Mat pixel, so the window grows or shrinks with the image.
		if (_displayTexture == null || _displayTexture.width != displayMatWidth ||
			_displayTexture.height != displayMatHeight) {
				selfTransform.sizeDelta = new Vector2(displayMatWidth, displayMatHeight);
				
				_colorBuffer = new Color32[displayMatWidth * displayMatHeight];
				// A texture made at runtime is not freed with the GameObject, so the old one is
				// destroyed before it is replaced.
				Destroy(_displayTexture);
				_displayTexture = new Texture2D(displayMatWidth, displayMatHeight, TextureFormat.RGBA32, false);
				_displayTexture.filterMode = FilterMode.Point;
				uiDisplayImage.texture = _displayTexture;
		}

		// Passes the cached buffer so the conversion does not allocate a new color array on each
		// frame.
		Utils.matToTexture2D(displayMat, _displayTexture, _colorBuffer);
    }

    public void SetProcessor(int dropdownOption)
    {
    }

    public void Close()
    {
        Destroy(gameObject);
    }
    
    private void OnDestroy() 
    {
        if (uiDropdown != null) {
            uiDropdown.onValueChanged.RemoveListener(SetProcessor);
        }
        Destroy(_displayTexture);
    }

    public void OnBeginDrag(PointerEventData pointerData)
    {
        _isDragging = true;

        // Moving the window last among its siblings makes it draw above the other windows.
        selfTransform.SetAsLastSibling();
    }

    public void OnDrag(PointerEventData pointerData)
    {
        // The screen-pixel delta is added directly, one anchored unit per pixel moved.
        selfTransform.anchoredPosition += pointerData.delta;
    }

    public void OnEndDrag(PointerEventData pointerData)
    {
        _isDragging = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click reported while the drag flag is set is ignored, so ending a drag doesn't close
        // the window.
        if (_isDragging) {
            return;
        }

        Close();
    }
}
