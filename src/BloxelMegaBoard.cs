/*
 * Holds boards placed at grid cells, keyed by GridLocation, inside megaboard.json. A deep Save
 * also saves each placed board as its own project.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// A mega board: boards laid out by cell.
/// </summary>
public class BloxelMegaBoard : BloxelProject {

	public static string directory = "megaboards";
	public static string filename = "megaboard.json";

	public Dictionary<GridLocation, BloxelBoard> boards = new Dictionary<GridLocation, BloxelBoard>();

	protected override string kindDirectory { get { return directory; } }
	protected override string kindFilename { get { return filename; } }

	protected override IEnumerable<BloxelProject> Children() {
		return boards.Values;
	}

	public BloxelMegaBoard(JsonTextReader reader, bool generateID) : base(reader, generateID) {
	}

	/// <summary>
	/// Lists every folder under the megaboards kind, even one without megaboard.json, or an empty
	/// array when none exist.
	/// </summary>
	public static DirectoryInfo[] GetSavedProjects() {
		return GetSavedIn(directory);
	}
}
