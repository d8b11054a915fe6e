/*
 * Loads every saved level directory into a pool keyed by level ID and passes it to OnComplete
 * handlers once the job finishes. SetupPool reads each directory's level JSON, rebuilds levels
 * that parsed without an ID, and queues directories that lack the JSON file. RemoveDeadDirectories
 * then deletes those queued directories. The pool, extraBoards and borkedLevels are recreated on
 * each run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

public class BatchLevelJob : ThreadedJob {

	//things to fill
	public bool 								isRunning = false;
	public Dictionary<string, BloxelLevel>		pool;
	public List<DirectoryInfo>					directoriesWithMissingProjects;
	/// <summary>
	/// Boards created while rebuilding ID-less levels, keyed by board ID and passed to OnComplete
	/// along with the pool.
	/// </summary>
	public Dictionary<string, BloxelBoard>		extraBoards;
	public List <BloxelLevel>					borkedLevels;

	public delegate void HandleParseComplete(Dictionary<string, BloxelLevel> _pool, Dictionary<string, BloxelBoard> _extraBoards, List<BloxelLevel> _borked);
	public event HandleParseComplete OnComplete;

	protected override void ThreadFunction() {
		isRunning = true;
		SetupPool();
	}

	protected override void OnFinished() {
		isRunning = false;

		// This is executed by the Unity main thread when the job is finished

		if (OnComplete != null) {
			OnComplete(pool, extraBoards, borkedLevels);
		}
	}

	public string badLevelName; //this is so when it suddenly fails at a specific project, we know who the culprit is. 

	void SetupPool() {

		pool = new Dictionary<string, BloxelLevel>();
		extraBoards = new Dictionary<string, BloxelBoard>();
		borkedLevels = new List<BloxelLevel>();
		directoriesWithMissingProjects = new List<DirectoryInfo>(); //here to hold dirs that have no json but are still there.

		DirectoryInfo[] savedLevelDirs = BloxelLevel.GetSavedDirectories();

		for (int i = 0; i < savedLevelDirs.Length; i++) {

			BloxelLevel _b = null;

			if (!File.Exists(savedLevelDirs[i].FullName + "/" + BloxelLevel.filename)) {
				directoriesWithMissingProjects.Add(savedLevelDirs[i]);
			} else {

				// Updated before each read, so after the run it holds the path of the last level
				// file attempted.
				badLevelName = savedLevelDirs [i].FullName + "/" + BloxelLevel.filename;

				// Any read or parse exception is swallowed and leaves _b null, so that directory
				// is neither pooled nor deleted.
				try {
					using (TextReader _f = File.OpenText(savedLevelDirs [i].FullName + "/" + BloxelLevel.filename)) {
						JsonTextReader _j = new JsonTextReader(_f);
						_b = new BloxelLevel(_j, false);
					}
				}
				catch (System.Exception) {
				}

				if (_b != null) {
					// A level that parsed but has no ID is rebuilt: a new 13x13 board filled with
					// orange is wrapped in a new level that takes the directory name as its GUID
					// and is saved back into that same directory.
					if(_b.ID() == null) {
						//MAKE one!
						//make a new board
						string[] _sSplit = savedLevelDirs[i].FullName.Split(new char[] { '/', '\\' });
						// Splitting on both separators yields the last path segment on either
						// platform, e.g. "saves/levels\abc" gives "abc".
						string _dir = _sSplit[_sSplit.Length - 1];

						BloxelBoard _newBoard = new BloxelBoard(true);
						for (int j = 0; j < 13; j++) {
							for (int k = 0; k < 13; k++) {
								_newBoard.blockColors[j, k] = BlockColor.Orange;
							}
						}

						extraBoards.Add(_newBoard.ID(), _newBoard);

						BloxelLevel _newLevel = new BloxelLevel(_newBoard, false);
						// The directory name must parse as a GUID; otherwise this constructor
						// throws, and it is outside the try.
						_newLevel.id = new System.Guid(_dir);
						_newLevel.projectPath = savedLevelDirs[i].FullName;
						_newLevel.Save(false, true);

						_b = _newLevel;

					}

						// When two directories hold the same ID, the first one found stays in the
						// pool.
						if (!pool.ContainsKey (_b.ID ())) {
							pool.Add (_b.ID (), _b);
						}
				}

			}

		}

		//strip shits who did not have boards
		for (int i = 0; i < borkedLevels.Count; i++) {
			pool.Remove(borkedLevels[i].ID());
		}

		// Runs only after the scan, so no queued directory is deleted while the array is still
		// being walked.
		RemoveDeadDirectories();
	}

	private void RemoveDeadDirectories() {
		for (int i = 0; i < directoriesWithMissingProjects.Count; i++) {
			if (Directory.Exists (directoriesWithMissingProjects [i].FullName)) {
				// Deletes recursively, removing the directory together with anything still inside
				// it.
				directoriesWithMissingProjects [i].Delete(true);
			}
		}

		if (directoriesWithMissingProjects != null && directoriesWithMissingProjects.Count > 0) {
			directoriesWithMissingProjects.Clear ();
		} 
	}

}
