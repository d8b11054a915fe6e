using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Scans saved character folders on a worker thread and collects characters by ID along with the
/// distinct tags.
/// </summary>
public class BatchCharacterJob : ThreadedJob {

	//things to fill
	public bool 								isRunning = false;
	public Dictionary<string, BloxelCharacter>		pool;
	public List<DirectoryInfo>					directoriesWithMissingProjects;
	public List<string>							tags;

	public delegate void HandleParseComplete(Dictionary<string, BloxelCharacter> _pool, List<string> _tags);
	public event HandleParseComplete OnComplete;

	protected override void ThreadFunction() {
		isRunning = true;
		SetupPool();
	}

	protected override void OnFinished() {
		isRunning = false;

		// This is executed by the Unity main thread when the job is finished

		if (OnComplete != null) {
			OnComplete(pool, tags);
		}
	}

	public string badCharacterName; //this is so when it suddenly fails at a specific project, we know who the culprit is. 

	void SetupPool() {

		pool = new Dictionary<string, BloxelCharacter>();
		tags = new List<string>();
		directoriesWithMissingProjects = new List<DirectoryInfo>(); //here to hold dirs that have no json but are still there.

		DirectoryInfo[] savedCharacterDirs = BloxelCharacter.GetSavedProjects();

		for (int i = 0; i < savedCharacterDirs.Length; i++) {

			BloxelCharacter _b = null;

			if (!File.Exists(savedCharacterDirs[i].FullName + "/" + BloxelCharacter.filename)) {
				directoriesWithMissingProjects.Add(savedCharacterDirs[i]);
			} else {

				// Set before parsing, so it names the file that was being read when a failure
				// stops the job.
				badCharacterName = savedCharacterDirs [i].FullName + "/" + BloxelCharacter.filename;

				// A parse failure leaves _b null, and that folder is neither pooled nor deleted.
				try {
					using (TextReader _f = File.OpenText(savedCharacterDirs [i].FullName + "/" + BloxelCharacter.filename)) {
						JsonTextReader _j = new JsonTextReader(_f);
						_b = new BloxelCharacter(_j, false);
					}
				}
				catch (System.Exception) {
				}

				if (_b != null) {
					// A character is only kept if it has an ID and at least one animation; in
					// every other case its folder is deleted.
					if(_b.ID() == null) {
						Directory.Delete(savedCharacterDirs[i].FullName,true);
					} else if(_b.animations.Count == 0) {
						Directory.Delete(savedCharacterDirs[i].FullName,true);
					} else {

						// When IDs repeat, the first character found wins and later ones add no
						// tags.
						if (!pool.ContainsKey (_b.ID ())) {
							pool.Add (_b.ID (), _b);

							//add tags, check against any existing ones.
							for (int j = 0; j < _b.tags.Count; j++) {
								if (!tags.Contains (_b.tags [j])) {
									tags.Add (_b.tags [j]);
								}
							}
						}

					}
				}

			}

		}

		// Folders with no character file are deleted here, after the loop has finished using the
		// directory array.
		RemoveDeadDirectories();
	}

	private void RemoveDeadDirectories() {
		for (int i = 0; i < directoriesWithMissingProjects.Count; i++) {
			if (Directory.Exists (directoriesWithMissingProjects [i].FullName)) {
				directoriesWithMissingProjects [i].Delete(true);
			}
		}

		if (directoriesWithMissingProjects != null && directoriesWithMissingProjects.Count > 0) {
			directoriesWithMissingProjects.Clear ();
		} 
	}

}
