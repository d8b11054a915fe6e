using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Scans saved game folders on a worker thread and collects games by ID along with the distinct
/// tags.
/// </summary>
public class BatchGameJob : ThreadedJob {

	//things to fill
	public bool 								isRunning = false;
	public Dictionary<string, BloxelGame>		pool;
	public List<DirectoryInfo>					directoriesWithMissingProjects;
	public List<string>							tags;

	public delegate void HandleParseComplete(Dictionary<string, BloxelGame> _pool, List<string> _tags);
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

	public string badGameName; //this is so when it suddenly fails at a specific project, we know who the culprit is. 

	void SetupPool() {

		pool = new Dictionary<string, BloxelGame>();
		tags = new List<string>();
		directoriesWithMissingProjects = new List<DirectoryInfo>(); //here to hold dirs that have no json but are still there.

		DirectoryInfo[] savedGameDirs = BloxelGame.GetSavedDirectories();

		for (int i = 0; i < savedGameDirs.Length; i++) {

			BloxelGame _b = null;

			// A folder with no game file is queued for deletion once the scan is done.
			if (!File.Exists(savedGameDirs[i].FullName + "/" + BloxelGame.filename)) {
				directoriesWithMissingProjects.Add(savedGameDirs[i]);
			} else {

				// Set before parsing, so it holds the path of the file that was being read if the
				// load fails.
				badGameName = savedGameDirs [i].FullName + "/" + BloxelGame.filename;

				// Any exception leaves _b null, so an unreadable game is skipped and its folder is
				// kept.
				try {
					using (TextReader _f = File.OpenText(savedGameDirs [i].FullName + "/" + BloxelGame.filename)) {
						JsonTextReader _j = new JsonTextReader(_f);
						_b = new BloxelGame(_j, false);
					}
				}
				catch (System.Exception) {
				}

				if (_b != null) {
					// A game that parsed without an ID has its folder removed.
					if(_b.ID() == null) {
						Directory.Delete(savedGameDirs[i].FullName,true);
					} else{

						// The first game seen for an ID is kept, and later duplicates are dropped
						// along with their tags.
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
