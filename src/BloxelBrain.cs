using System.IO;
using Newtonsoft.Json;

/// <summary>
/// A saved brain, known by its ID and tags.
/// </summary>
public class BloxelBrain : BloxelProject {

	public static string directory = "brains";
	public static string filename = "brain.json";

	protected override string kindDirectory { get { return directory; } }
	protected override string kindFilename { get { return filename; } }

	public BloxelBrain(JsonTextReader reader) : base(reader, false) {
	}

	public static DirectoryInfo[] GetSavedBrains() {
		return GetSavedIn(directory);
	}
}
