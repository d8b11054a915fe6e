/*
 * Draws the 13x13 color-classification grid into a small point-filtered texture shown in a
 * RawImage. Awake creates the texture and fills it with a flat background. UpdateTexture2D
 * repaints every cell from ColorClassifier.BlockColors, and UpdateBlockInTexture2D repaints one.
 * Each cell is a 2x2 block at a 3-pixel pitch starting at pixel 4, so the 1-pixel gaps and the
 * margins keep the background. Pressing R reruns classification and repaints.
 */
using UnityEngine;
using DiscoCapture;
using UnityEngine.UI;

public class ColorVisualizer : MonoBehaviour
{
	public RawImage uiRawImage;
	
	public Texture2D texture;
	public Color[] colors;

    /// <summary>
    /// Indexed by the BlockColor value cast to byte, so this order must match the enum. A value of
    /// 9 or higher would go past these nine entries.
    /// </summary>
    public static Color[] blockColorArrayRGB = new Color[]
    {
        new Color(248.0f/255.0f,  79.0f/255.0f,  94.0f/255.0f, 1), // red
        new Color(249.0f/255.0f, 137.0f/255.0f,  58.0f/255.0f, 1), // orange
        new Color(252.0f/255.0f, 236.0f/255.0f,  39.0f/255.0f, 1), // yellow
        new Color( 45.0f/255.0f, 208.0f/255.0f,  59.0f/255.0f, 1), // green
        new Color( 98.0f/255.0f, 177.0f/255.0f, 231.0f/255.0f, 1), // blue
        new Color(120.0f/255.0f,  88.0f/255.0f, 176.0f/255.0f, 1), // purple
        new Color(237.0f/255.0f,  57.0f/255.0f, 189.0f/255.0f, 1), // pink
        Color.white, // should only every be used during white/blank classification so we don't try to draw it.
        Color.black // nothing
    };

	private void Awake()
	{
		// 46 pixels square: 3 pixels per cell for 13 cells plus 7 pixels of margin, each cell
		// drawn as 2x2 with a 1-pixel gap.
		texture = new Texture2D(13 * 3 + 7, 13 * 3 + 7, TextureFormat.ARGB32, false);
		texture.filterMode = FilterMode.Point;

		// One entry per pixel: 46 * 46 = 2116.
		colors = new Color[texture.width * texture.height];

		for (int index = 0; index < colors.Length; index++) {
			colors[index] = new Color(0.20784314f, 0.20784314f, 0.20784314f, 1f);
		}

		texture.SetPixels(colors);
		// Apply uploads the pixel changes. Without it, SetPixels has no visible effect.
		texture.Apply();
		
		uiRawImage.texture = texture;
	}

	private void Update() 
	{
		if (Input.GetKeyDown(KeyCode.R)) {
			ColorClassifier.ClassifyAllBlocks(true, 0);
			UpdateTexture2D();
		}
	}

	public void UpdateTexture2D(bool darken = false)
	{
		Color currentBlockColor = new Color();

		int blockCenterTextureIndexX = 0;
		int blockCenterTextureIndexY = 0;

		for (int col = 0; col < ColorClassifier.BlockColors.GetLength(0); col++) {
			for (int row = 0; row < ColorClassifier.BlockColors.GetLength(1); row++) {
				// The first index of BlockColors is used as the column here, and that column
				// becomes the texture x.
				currentBlockColor = blockColorArrayRGB[(byte)ColorClassifier.BlockColors[col, row]];

				if (darken) {
					// Moves 25% toward transparent black, which scales RGB and alpha to 0.75 of
					// their values.
					currentBlockColor = Color.Lerp(currentBlockColor, Color.clear, 0.25f);
				}

				// For example, col 2, row 5 paints x 10 to 11 and y 19 to 20. Cell 12 ends at
				// pixel 41, which leaves margin up to 45.
				blockCenterTextureIndexX = 4 + col * 3;
				blockCenterTextureIndexY = 4 + row * 3;
				texture.SetPixel(blockCenterTextureIndexX, blockCenterTextureIndexY, currentBlockColor);
				texture.SetPixel(blockCenterTextureIndexX + 1, blockCenterTextureIndexY + 1, currentBlockColor);
				texture.SetPixel(blockCenterTextureIndexX, blockCenterTextureIndexY + 1, currentBlockColor);
				texture.SetPixel(blockCenterTextureIndexX + 1, blockCenterTextureIndexY, currentBlockColor);
			}
		}

		texture.Apply();
	}
	
	/// <summary>
	/// Same cell mapping as UpdateTexture2D but with no darken option. Each call runs Apply on the
	/// whole texture, so repainting many cells this way uploads it many times.
	/// </summary>
	public void UpdateBlockInTexture2D(int c, int r)
	{
		Color currentBlockColor = new Color();
		int blockCenterTextureIndexX = 0;
		int blockCenterTextureIndexY = 0;

		currentBlockColor = blockColorArrayRGB[(byte)ColorClassifier.BlockColors[c, r]];

		blockCenterTextureIndexX = 4 + c * 3;
		blockCenterTextureIndexY = 4 + r * 3;
		texture.SetPixel(blockCenterTextureIndexX, blockCenterTextureIndexY, currentBlockColor);
		texture.SetPixel(blockCenterTextureIndexX + 1, blockCenterTextureIndexY + 1, currentBlockColor);
		texture.SetPixel(blockCenterTextureIndexX, blockCenterTextureIndexY + 1, currentBlockColor);
		texture.SetPixel(blockCenterTextureIndexX + 1, blockCenterTextureIndexY, currentBlockColor);

		texture.Apply();
	}
}
