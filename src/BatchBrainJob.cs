using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Scans saved brain folders on a worker thread, loads each brain file, and collects brains by ID
/// along with the distinct tags.
/// </summary>
public class BatchBrainJob : ThreadedJob {

	//things to fill
	public bool 								isRunning = false;
	public Dictionary<string, BloxelBrain>		brainPool;
	public List<DirectoryInfo>					directoriesWithMissingProjects;
	public List<string>							tags;

	public delegate void HandleParseComplete(Dictionary<string, BloxelBrain> _pool, List<string> _tags);
	public event HandleParseComplete OnComplete;

	protected override void ThreadFunction() {
		isRunning = true;
		SetupBrainPool();
	}

	protected override void OnFinished() {
		isRunning = false;

		// This is executed by the Unity main thread when the job is finished

		if (OnComplete != null) {
			OnComplete(brainPool, tags);
		}
	}

	public string badBrainName; //this is so when it suddenly fails at a specific project, we know who the culprit is. 

	void SetupBrainPool() {

		brainPool = new Dictionary<string, BloxelBrain>();
		tags = new List<string>();
		directoriesWithMissingProjects = new List<DirectoryInfo>(); //here to hold dirs that have no json but are still there.

		DirectoryInfo[] savedBrainDirs = BloxelBrain.GetSavedBrains();

		for (int i = 0; i < savedBrainDirs.Length; i++) {

			BloxelBrain _b = null;

			// A folder with no brain file is queued and deleted only after the whole scan has
			// finished.
			if (!File.Exists(savedBrainDirs[i].FullName + "/" + BloxelBrain.filename)) {
				directoriesWithMissingProjects.Add(savedBrainDirs[i]);
			} else {

				// Set before parsing, so a crash during the load leaves the path of the file that
				// caused it.
				badBrainName = savedBrainDirs [i].FullName + "/" + BloxelBrain.filename;

				// A failed read or parse leaves _b null, so the folder is skipped and left on
				// disk.
				try {
					using (TextReader _f = File.OpenText(savedBrainDirs [i].FullName + "/" + BloxelBrain.filename)) {
						JsonTextReader _j = new JsonTextReader(_f);
						_b = new BloxelBrain(_j);
					}
				}
				catch (System.Exception) {
				}

				if (_b != null) {
					// A brain that parsed without an ID has its whole folder deleted.
					if(_b.ID() == null) {
						Directory.Delete(savedBrainDirs[i].FullName,true);
					} else{

						// Duplicate IDs keep the first brain found; tags from the later duplicates
						// are not collected.
						if (!brainPool.ContainsKey (_b.ID ())) {
							brainPool.Add (_b.ID (), _b);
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
