/*
 * Holds a game and its optional cover board, written inside game.json. A deep Save also saves that
 * board as a board project.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// A game, shown by its cover board.
/// </summary>
public class BloxelGame : BloxelProject {

	public static string directory = "games";
	public static string filename = "game.json";

	public BloxelBoard coverBoard;

	protected override string kindDirectory { get { return directory; } }
	protected override string kindFilename { get { return filename; } }

	protected override IEnumerable<BloxelProject> Children() {
		// Without a cover board this yields nothing, so a deep save writes only game.json.
		if (coverBoard != null) {
			yield return coverBoard;
		}
	}

	public BloxelGame(JsonTextReader reader, bool generateID) : base(reader, generateID) {
	}

	public static DirectoryInfo[] GetSavedDirectories() {
		return GetSavedIn(directory);
	}
}
