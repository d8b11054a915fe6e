/*
 * Holds an animation's frames as boards written inside animation.json. A deep Save also saves each
 * board, through Children, as its own board project.
 */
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

	public BloxelAnimation(JsonTextReader reader, bool generateID) : base(reader, generateID) {
	}

	/// <summary>
	/// Built from JSON text, it never generates an ID, because the base reads with generateID
	/// false.
	/// </summary>
	public BloxelAnimation(string json, DataSource source) : base(json) {
	}

	public static DirectoryInfo[] GetSavedDirectories() {
		return GetSavedIn(directory);
	}
}
