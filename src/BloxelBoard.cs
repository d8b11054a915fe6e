using System.IO;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// A 13x13 board of block colours, indexed [column, row].
/// </summary>
public class BloxelBoard : BloxelProject {

	public static string directory = "boards";
	public static string filename = "board.json";

	/// <summary>
	/// The board's own colour behind its blocks (the background ColorVisualizer draws boards on).
	/// </summary>
	public static Color baseUIBoardColor = new Color(0.20784314f, 0.20784314f, 0.20784314f, 1f);

	public BlockColor[,] blockColors = new BlockColor[13, 13];

	protected override string kindDirectory { get { return directory; } }
	protected override string kindFilename { get { return filename; } }

	[JsonConstructor]
	BloxelBoard() {
	}

	/// <summary>
	/// A blank board, with a new ID when generateID is set.
	/// </summary>
	public BloxelBoard(bool generateID) {
		for (int c = 0; c < 13; c++) {
			for (int r = 0; r < 13; r++) {
				blockColors[c, r] = BlockColor.Blank;
			}
		}
		InitID(generateID);
	}

	public BloxelBoard(BlockColor[,] colors, bool generateID) {
		blockColors = colors;
		InitID(generateID);
	}

	public BloxelBoard(JsonTextReader reader) : base(reader, false) {
	}

	public BloxelBoard(string json, DataSource source) : base(json) {
	}

	public static DirectoryInfo[] GetSavedBoards() {
		return GetSavedIn(directory);
	}

	/// <summary>
	/// Fills colors (169) in texture order, row by row from the bottom.
	/// Blank cells are clear when clearBlanks is set, else the board colour.
	/// </summary>
	public void GetColorsNonAlloc(ref Color[] colors, bool clearBlanks) {
		for (int r = 0; r < 13; r++) {
			for (int c = 0; c < 13; c++) {
				BlockColor color = blockColors[c, r];
				if (color == BlockColor.Blank) {
					colors[r * 13 + c] = clearBlanks ? Color.clear : baseUIBoardColor;
				} else {
					colors[r * 13 + c] = ColorVisualizer.blockColorArrayRGB[(int)color];
				}
			}
		}
	}
}
