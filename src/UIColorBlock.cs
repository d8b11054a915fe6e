/*
 * A clickable palette swatch whose base click is re-raised as OnPress, carrying the block itself.
 */
using UnityEngine;
using UnityEngine.UI;
using BloxelCreator;

public class UIColorBlock : UIInteractable 
{
	public Image image;
	public Image logo;
	public Text text;
	
	public delegate void HandleClick(UIColorBlock block);
	public event HandleClick OnPress;

	public PaletteColor paletteColor;

	void Awake()
	{
		logo.enabled = false;
	}

	void Start () 
	{
		OnClick += HandlePress;
	}

	void OnDestroy()
	{
		OnClick -= HandlePress;
	}

	void HandlePress()
	{
		if(OnPress != null)
		{
			OnPress(this);
		}
	}

	public void Init(PaletteColor color)
	{
		paletteColor = color;

		// The enum name is split on underscores and parts 1 to 3 are joined with commas, so the
		// name needs at least four parts; P_1_2_3 shows as 1,2,3.
		string[] paletteColorArray = color.ToString().Split('_');

		string red = paletteColorArray[1];
		string green = paletteColorArray[2];
		string blue = paletteColorArray[3];

		text.text = red + "," + green + "," + blue;

		image.color = ColorUtilities.PaletteColorToUnityColor(color);
	}
}
