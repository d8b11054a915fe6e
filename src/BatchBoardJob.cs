using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Scans every saved board folder on a worker thread, loads each board file, and collects boards by
/// ID along with the set of distinct tags.
/// </summary>
public class BatchBoardJob : ThreadedJob {

	//things to fill
	public bool 								isRunning = false;
	public Dictionary<string, BloxelBoard>		boardPool;
	public List<DirectoryInfo>					directoriesWithMissingProjects;
	public List<string>							tags;

	public delegate void HandleParseComplete(Dictionary<string, BloxelBoard> _pool, List<string> _tags);
	public event HandleParseComplete OnComplete;

	protected override void ThreadFunction() {
		isRunning = true;
		SetupBoardPool();
	}

	protected override void OnFinished() {
		isRunning = false;

		// This is executed by the Unity main thread when the job is finished

		if (OnComplete != null) {
			OnComplete(boardPool, tags);
		}
	}

	public string badBoardName; //this is so when it suddenly fails at a specific project, we know who the culprit is. 

	void SetupBoardPool() {

		boardPool = new Dictionary<string, BloxelBoard>();
		tags = new List<string>();
		directoriesWithMissingProjects = new List<DirectoryInfo>(); //here to hold dirs that have no json but are still there.

		DirectoryInfo[] savedBoardDirs = BloxelBoard.GetSavedBoards();

		for (int i = 0; i < savedBoardDirs.Length; i++) {

			BloxelBoard _b = null;

			// A folder with no board file is only queued here and is deleted later, after the
			// loop.
			if (!File.Exists(savedBoardDirs[i].FullName + "/" + BloxelBoard.filename)) {
				directoriesWithMissingProjects.Add(savedBoardDirs[i]);
			} else {

				// Set before parsing, so if a load fails this still holds the path of the file
				// being read.
				badBoardName = savedBoardDirs [i].FullName + "/" + BloxelBoard.filename;

				// Any parse or read failure is swallowed and leaves _b null, so that folder is
				// skipped but never deleted.
				try {
					using (TextReader _f = File.OpenText(savedBoardDirs [i].FullName + "/" + BloxelBoard.filename)) {
						JsonTextReader _j = new JsonTextReader(_f);
						_b = new BloxelBoard(_j);
					}
				}
				catch (System.Exception) {
				}

				if (_b != null) {
					// A board that parsed but has no ID is removed together with its whole folder.
					if(_b.ID() == null) {
						Directory.Delete(savedBoardDirs[i].FullName,true);
					} else{

						// When two folders share an ID, the first one found is kept and later ones
						// are ignored, tags included.
						if (!boardPool.ContainsKey (_b.ID ())) {
							boardPool.Add (_b.ID (), _b);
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

		// The list is always non-null here, because SetupBoardPool assigns it before this is
		// called.
		if (directoriesWithMissingProjects != null && directoriesWithMissingProjects.Count > 0) {
			directoriesWithMissingProjects.Clear ();
		} 
	}

}
