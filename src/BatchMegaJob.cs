using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Scans saved mega board folders on a worker thread and collects them by ID along with the
/// distinct tags.
/// </summary>
public class BatchMegaJob : ThreadedJob {

	//things to fill
	public bool 								isRunning = false;
	public Dictionary<string, BloxelMegaBoard>		pool;
	public List<DirectoryInfo>					directoriesWithMissingProjects;
	public List<string>							tags;

	public delegate void HandleParseComplete(Dictionary<string, BloxelMegaBoard> _pool, List<string> _tags);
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

	public string badMegaBoardName; //this is so when it suddenly fails at a specific project, we know who the culprit is. 

	void SetupPool() {

		pool = new Dictionary<string, BloxelMegaBoard>();
		tags = new List<string>();
		directoriesWithMissingProjects = new List<DirectoryInfo>(); //here to hold dirs that have no json but are still there.

		DirectoryInfo[] savedBoardDirs = BloxelMegaBoard.GetSavedProjects();

		for (int i = 0; i < savedBoardDirs.Length; i++) {

			BloxelMegaBoard _b = null;

			if (!File.Exists(savedBoardDirs[i].FullName + "/" + BloxelMegaBoard.filename)) {
				directoriesWithMissingProjects.Add(savedBoardDirs[i]);
			} else {

				// Set before parsing, so a failure leaves the path of the file that caused it.
				badMegaBoardName = savedBoardDirs [i].FullName + "/" + BloxelMegaBoard.filename;

				// A parse failure leaves _b null, so the folder is neither pooled nor deleted.
				try {
					using (TextReader _f = File.OpenText(savedBoardDirs [i].FullName + "/" + BloxelMegaBoard.filename)) {
						JsonTextReader _j = new JsonTextReader(_f);
						_b = new BloxelMegaBoard(_j, false);
					}
				}
				catch (System.Exception) {
				}

				if (_b != null) {
					// A mega board that parsed without an ID has its whole folder deleted.
					if(_b.ID() == null) {
						Directory.Delete(savedBoardDirs[i].FullName,true);
					} else{

						// When IDs repeat, the first mega board found is kept and the later ones
						// add no tags.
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

		// Folders with no mega board file are deleted here, after the loop.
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
