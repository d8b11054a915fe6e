using UnityEngine;

namespace BloxelCreator
{
	/// <summary>
	/// A stored 13x13 grid of block colours (a capture template), flattened column by column: entry
	/// col * 13 + row holds the block at [col, row].
	/// </summary>
	public class BlockColorArray : ScriptableObject
	{
		public BlockColor[] blockColors = new BlockColor[169];

		/// <summary>
		/// Copies the stored colours into the given 13x13 grid.
		/// </summary>
		public void CopyBlockColorsFromCurrentData(BlockColor[,] destination)
		{
			for (int col = 0; col < 13; col++)
			{
				for (int row = 0; row < 13; row++)
				{
					destination[col, row] = blockColors[col * 13 + row];
				}
			}
		}
	}
}
