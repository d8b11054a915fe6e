using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// A level: its cover board, whose colours lay out the tiles, and the boards of its background by
/// cell.
/// </summary>
public class BloxelLevel : BloxelProject {

	public static string directory = "levels";
	public static string filename = "level.json";

	public BloxelBoard coverBoard;
	public Dictionary<GridLocation, BloxelBoard> backgroundTiles = new Dictionary<GridLocation, BloxelBoard>();

	protected override string kindDirectory { get { return directory; } }
	protected override string kindFilename { get { return filename; } }

	protected override IEnumerable<BloxelProject> Children() {
		if (coverBoard != null) {
			yield return coverBoard;
		}
		foreach (BloxelBoard board in backgroundTiles.Values) {
			yield return board;
		}
	}

	public BloxelLevel(BloxelBoard coverBoard, bool generateID) {
		this.coverBoard = coverBoard;
		InitID(generateID);
	}

	public BloxelLevel(JsonTextReader reader, bool generateID) : base(reader, generateID) {
	}

	public static DirectoryInfo[] GetSavedDirectories() {
		return GetSavedIn(directory);
	}
}
