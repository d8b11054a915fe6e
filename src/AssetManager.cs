/*
 * Loads the saved projects and the shipped themes one job per frame loop. Awake fills the palette.
 * Start reads the default character animations and the theme templates from disk, wires each batch
 * job's OnComplete to merge its results into the pools, and starts only the first job. Each Update
 * polls the current job; when that job reports done it starts the next, and templatesLoaded is set
 * after the last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BloxelCreator;

/// <summary>
/// Loads the saved projects into pools by ID, builds the themes from their templates, and sets
/// templatesLoaded once every job has finished. The jobs run one after another, so no scan sees a
/// folder that another job is still writing.
/// </summary>
public class AssetManager : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake; other code reaches the manager through it.
	/// </summary>
	public static AssetManager instance;

	public const string ThemesPath = "/Resources/Themes/";
	public const string DefaultCharacterPath = "/Resources/DefaultCharacter";

	public bool templatesLoaded;

	public Dictionary<string, BloxelBoard> boardPool = new Dictionary<string, BloxelBoard>();
	public Dictionary<string, BloxelAnimation> animationPool = new Dictionary<string, BloxelAnimation>();
	public Dictionary<string, BloxelMegaBoard> megaBoardPool = new Dictionary<string, BloxelMegaBoard>();
	public Dictionary<string, BloxelCharacter> characterPool = new Dictionary<string, BloxelCharacter>();
	public Dictionary<string, BloxelGame> gamePool = new Dictionary<string, BloxelGame>();
	public Dictionary<string, BloxelLevel> levelPool = new Dictionary<string, BloxelLevel>();
	public Dictionary<string, BloxelAnimation> defaultCharacterAnimations = new Dictionary<string, BloxelAnimation>();
	public Dictionary<BlockColor, BloxelProject>[] themes;

	/// <summary>
	/// One colour per PaletteColor, indexed by its value.
	/// </summary>
	public Color[] orderedPalette;

	/// <summary>
	/// Jobs run in list order, and _currentJob indexes the one being polled.
	/// </summary>
	private List<ThreadedJob> _jobs = new List<ThreadedJob>();
	private int _currentJob;

	void Awake() {
		instance = this;

		PaletteColor[] paletteColors = Enum.GetValues(typeof(PaletteColor)) as PaletteColor[];
		orderedPalette = new Color[paletteColors.Length];
		foreach (PaletteColor p in paletteColors) {
			// The cast to int is the array index, so PaletteColor values are taken to run from 0
			// without gaps.
			orderedPalette[(int)p] = ColorUtilities.PaletteColorToUnityColor(p);
		}
	}

	void Start() {
		// Shipped with the app: default animations by file name.
		foreach (string file in SortedJsonFiles(Application.dataPath + DefaultCharacterPath)) {
			// Animations are keyed by file name without its extension.
			defaultCharacterAnimations[Path.GetFileNameWithoutExtension(file)] = new BloxelAnimation(File.ReadAllText(file), DataSource.JSONString);
		}

		// The animation job saves new boards, so it runs before the board scan.
		BatchAnimationJob animationJob = new BatchAnimationJob();
		animationJob.OnComplete += (pool, tags, addedBoards) => {
			AddAll(animationPool, pool);
			foreach (BloxelBoard b in addedBoards) {
				// TryAdd keeps the first entry for an ID, so a board added here wins over a board
				// with the same ID found later by the board job.
				boardPool.TryAdd(b.ID(), b);
			}
		};
		BatchLevelJob levelJob = new BatchLevelJob();
		levelJob.OnComplete += (pool, extraBoards, borked) => {
			AddAll(levelPool, pool);
			AddAll(boardPool, extraBoards);
		};
		BatchBoardJob boardJob = new BatchBoardJob();
		boardJob.OnComplete += (pool, tags) => AddAll(boardPool, pool);
		BatchMegaJob megaJob = new BatchMegaJob();
		megaJob.OnComplete += (pool, tags) => AddAll(megaBoardPool, pool);
		BatchCharacterJob characterJob = new BatchCharacterJob();
		characterJob.OnComplete += (pool, tags) => AddAll(characterPool, pool);
		BatchGameJob gameJob = new BatchGameJob();
		gameJob.OnComplete += (pool, tags) => AddAll(gamePool, pool);

		ThemeBuilderJob themeJob = new ThemeBuilderJob();
		themeJob.templates = new Dictionary<ThemeType, string[]>();
		themeJob.jsonLookup = new Dictionary<ThemeType, List<string>>();
		foreach (ThemeType type in Enum.GetValues(typeof(ThemeType))) {
			// Each theme type has its own folder. Template paths and their JSON text are stored in
			// the same sorted order, so index i in one matches index i in the other.
			string[] files = SortedJsonFiles(Application.dataPath + ThemesPath + type);
			themeJob.templates[type] = files;
			themeJob.jsonLookup[type] = new List<string>();
			foreach (string file in files) {
				themeJob.jsonLookup[type].Add(File.ReadAllText(file));
			}
		}
		themeJob.OnComplete += (_themes) => themes = _themes;

		_jobs.AddRange(new ThreadedJob[] { animationJob, levelJob, boardJob, megaJob, characterJob, gameJob, themeJob });
		// Only the first job starts here. Unity calls Start before the first Update, so the list
		// is full when Update first reads it.
		_jobs[0].Start();
	}

	void Update() {
		// Once loading is done, Update returns at once; until then it waits for the current job's
		// Update to return true.
		if (templatesLoaded || !_jobs[_currentJob].Update()) {
			return;
		}
		_currentJob++;
		if (_currentJob < _jobs.Count) {
			_jobs[_currentJob].Start();
		} else {
			templatesLoaded = true;
		}
	}

	static void AddAll<T>(Dictionary<string, T> pool, Dictionary<string, T> found) {
		foreach (KeyValuePair<string, T> kvp in found) {
			// Existing keys are kept: if the pool already holds an ID, the newly found project
			// with that ID is dropped.
			pool.TryAdd(kvp.Key, kvp.Value);
		}
	}

	static string[] SortedJsonFiles(string dir) {
		string[] files = Directory.GetFiles(dir, "*.json");
		// Ordinal sorting compares raw character codes, so "B.json" comes before "a.json" in any
		// culture.
		Array.Sort(files, StringComparer.Ordinal);
		return files;
	}
}
