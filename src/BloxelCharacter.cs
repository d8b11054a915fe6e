/*
 * Holds a character's animations keyed by name, all written inside character.json. A deep Save
 * recurses through each animation and then its boards, so every frame is also saved in the boards
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// A character: its animations by name.
/// </summary>
public class BloxelCharacter : BloxelProject {

	public static string directory = "characters";
	public static string filename = "character.json";

	public Dictionary<string, BloxelAnimation> animations = new Dictionary<string, BloxelAnimation>();

	protected override string kindDirectory { get { return directory; } }
	protected override string kindFilename { get { return filename; } }

	protected override IEnumerable<BloxelProject> Children() {
		return animations.Values;
	}

	public BloxelCharacter(JsonTextReader reader, bool generateID) : base(reader, generateID) {
	}

	public static DirectoryInfo[] GetSavedProjects() {
		return GetSavedIn(directory);
	}
}
