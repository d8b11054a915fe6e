using UnityEngine;

/// <summary>
/// How a project cover is drawn: each of the 13x13 blocks is blockSize pixels square with gutter
/// pixels between blocks and border pixels around the grid, on the board colour; blank blocks are
/// clear when clearBlanks is set.
/// </summary>
public class CoverStyle
{
	public Color boardColor;
	public int blockSize;
	public int gutter;
	public int border;
	public bool clearBlanks;

	public CoverStyle(Color boardColor, int blockSize, int gutter, int border, bool clearBlanks)
	{
		this.boardColor = boardColor;
		this.blockSize = blockSize;
		this.gutter = gutter;
		this.border = border;
		this.clearBlanks = clearBlanks;
	}
}
