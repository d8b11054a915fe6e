using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// An animation: its frames, in order, as boards.
/// </summary>
public class BloxelAnimation : BloxelProject {

	public static string directory = "animations";
	public static string filename = "animation.json";

	public List<BloxelBoard> boards = new List<BloxelBoard>();

	protected override string kindDirectory { get { return directory; } }
	protected override string kindFilename { get { return filename; } }

	protected override IEnumerable<BloxelProject> Children() {
		return boards;
	}

	[JsonConstructor]
	BloxelAnimation() {
	}

	/// <summary>
	/// Reads a saved animation; a file without an ID gets a new one only when generateID is set.
	/// </summary>
	public BloxelAnimation(JsonTextReader reader, bool generateID) {
		Populate(reader);
		InitID(generateID);
	}

	public BloxelAnimation(string json, DataSource source) {
		Populate(json);
	}

	public static DirectoryInfo[] GetSavedDirectories() {
		return GetSavedIn(directory);
	}
}
