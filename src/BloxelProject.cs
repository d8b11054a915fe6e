using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// A saved project. Each lives in its own folder, persistentDataPath/&lt;kind&gt;/&lt;ID&gt;, as one
/// JSON file of its public fields; child projects are kept inside their parent's file.
/// </summary>
public abstract class BloxelProject {

	public Guid id;
	public List<string> tags = new List<string>();

	[JsonIgnore]
	public string projectPath;

	protected abstract string kindDirectory { get; }
	protected abstract string kindFilename { get; }

	protected BloxelProject() {
	}

	/// <summary>
	/// Reads a saved project; a file without an ID gets a new one only when generateID is set.
	/// </summary>
	protected BloxelProject(JsonReader reader, bool generateID) {
		JsonSerializer.CreateDefault().Populate(reader, this);
		InitID(generateID);
	}

	protected BloxelProject(string json) : this(new JsonTextReader(new StringReader(json)), false) {
	}

	/// <summary>
	/// The projects saved inside this one, which a deep save also saves as projects of their own.
	/// </summary>
	protected virtual IEnumerable<BloxelProject> Children() {
		yield break;
	}

	/// <summary>
	/// The ID as text, or null when the project has none.
	/// </summary>
	public string ID() {
		return id == Guid.Empty ? null : id.ToString();
	}

	protected void InitID(bool generateID) {
		if (generateID && id == Guid.Empty) {
			id = Guid.NewGuid();
		}
	}

	/// <summary>
	/// Writes the project file into projectPath (by default the folder named by its ID). A deep save
	/// first saves the child projects; without overwrite an existing file is kept. Returns whether
	/// the file was written.
	/// </summary>
	public bool Save(bool deep, bool overwrite) {
		if (deep) {
			foreach (BloxelProject child in Children()) {
				child.Save(true, overwrite);
			}
		}

		if (projectPath == null) {
			projectPath = KindPath(kindDirectory) + "/" + ID();
		}
		string file = projectPath + "/" + kindFilename;
		if (!overwrite && File.Exists(file)) {
			return false;
		}

		Directory.CreateDirectory(projectPath);
		File.WriteAllText(file, JsonConvert.SerializeObject(this));
		return true;
	}

	static string KindPath(string kind) {
		return Application.persistentDataPath + "/" + kind;
	}

	protected static DirectoryInfo[] GetSavedIn(string kind) {
		DirectoryInfo dir = new DirectoryInfo(KindPath(kind));
		return dir.Exists ? dir.GetDirectories() : new DirectoryInfo[0];
	}

	static int CountSaved(string kind, string filename) {
		int count = 0;
		foreach (DirectoryInfo dir in GetSavedIn(kind)) {
			if (File.Exists(dir.FullName + "/" + filename)) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The guest's unsynced assets: every project saved on this device.
	/// </summary>
	public static int GetGuestAssetCount() {
		return CountSaved(BloxelBoard.directory, BloxelBoard.filename)
			+ CountSaved(BloxelAnimation.directory, BloxelAnimation.filename)
			+ CountSaved(BloxelMegaBoard.directory, BloxelMegaBoard.filename)
			+ CountSaved(BloxelCharacter.directory, BloxelCharacter.filename)
			+ CountSaved(BloxelBrain.directory, BloxelBrain.filename)
			+ CountSaved(BloxelGame.directory, BloxelGame.filename)
			+ CountSaved(BloxelLevel.directory, BloxelLevel.filename);
	}
}
