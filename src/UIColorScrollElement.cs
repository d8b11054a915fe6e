/*
 * A recycled color cell that tints itself with its palette entry and shows a logo only for core
 * colors. It shrinks while pressed and reports clicks through OnClick.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using DG.Tweening;
using BloxelCreator;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(UIInteractable))]
public class UIColorScrollElement : EnhancedScrollerCellView 
{
	public delegate void HandleOnClick(UIColorScrollElement uiColorScrollElement);
	public event HandleOnClick OnClick;

	public UIColorPicker controller;

	public PaletteColor paletteColor;

	public UIInteractable uiInteractable;
	private Image _uiImage;
	public Image uiImageLogo;

	void Awake()
	{
		_uiImage = GetComponent<Image>();
	}
	
	/// <summary>
	/// Handlers are attached on enable and detached on disable, so a pooled cell that is switched
	/// off stops reacting.
	/// </summary>
	void OnEnable () 
	{
		uiInteractable.OnClick += ElementClicked;
		uiInteractable.OnDown += ElementPressed;
		uiInteractable.OnUp += ElementReleased;
	}

	void OnDisable()
	{
		uiInteractable.OnClick -= ElementClicked;
		uiInteractable.OnDown -= ElementPressed;
		uiInteractable.OnUp -= ElementReleased;
	}

	void ElementClicked()
	{
		if(OnClick != null)
		{
			OnClick(this);
		}
	}

	void ElementPressed()
	{
		transform.DOScale(0.9f, UIAnimationManager.speedFast);
	}
	
	void ElementReleased()
	{
		transform.DOScale(1, UIAnimationManager.speedFast);
	}

	public void Init(PaletteColor _paletteColor)
	{
		paletteColor = _paletteColor;

		// The enum's integer value indexes orderedPalette, and Awake must already have cached the
		// Image.
		_uiImage.color = AssetManager.instance.orderedPalette [(int)paletteColor];

		// A core color is any value present in blockColorToPaletteColor; other colors hide the
		// logo by scaling it to zero.
		if (isCoreColor (paletteColor))
		{
			uiImageLogo.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
		} 
		else
		{
			uiImageLogo.transform.localScale = Vector3.zero;
		}
	}

	bool isCoreColor(PaletteColor _paletteColor)
	{
		return (ColorUtilities.blockColorToPaletteColor.ContainsValue(_paletteColor));
	}
}
