using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a project's cover: its board (an animation's first frame) drawn into a texture.
/// </summary>
public class UIProjectCover : MonoBehaviour
{
	public RawImage uiRawImage;
	public Texture2D texture;
	Color[] _blockColors = new Color[169];

	public void Init(BloxelProject project, CoverStyle style)
	{
		BloxelBoard board = project as BloxelBoard;
		if (board == null)
		{
			board = ((BloxelAnimation)project).boards[0];
		}

		int size = 13 * style.blockSize + 12 * style.gutter + 2 * style.border;
		Color[] colors = new Color[size * size];
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = style.boardColor;
		}

		// Block (c, r) starts at border + c or r times (blockSize + gutter); row 0 is the bottom.
		board.GetColorsNonAlloc(ref _blockColors, style.clearBlanks);
		for (int i = 0; i < 169; i++)
		{
			int x0 = style.border + (i % 13) * (style.blockSize + style.gutter);
			int y0 = style.border + (i / 13) * (style.blockSize + style.gutter);
			for (int y = y0; y < y0 + style.blockSize; y++)
			{
				for (int x = x0; x < x0 + style.blockSize; x++)
				{
					colors[y * size + x] = _blockColors[i];
				}
			}
		}

		texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
		texture.filterMode = FilterMode.Point;
		texture.SetPixels(colors);
		texture.Apply();
		uiRawImage.texture = texture;
	}
}
