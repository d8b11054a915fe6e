/*
 * Builds one color-to-project dictionary per ThemeType from template JSON supplied before the job
 * starts, then hands the array to OnComplete handlers. SetupThemeTemplates walks the enum values,
 * and ThemeDictionaryInit parses each template into a board or animation keyed by the color in its
 * file name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class ThemeBuilderJob : ThreadedJob {

	//things to fill
	public bool 								isRunning = false;
	/// <summary>
	/// Template paths per theme. Both templates and jsonLookup must be filled before the job runs,
	/// and entry i of jsonLookup holds the JSON for path i.
	/// </summary>
	public Dictionary<ThemeType, string[]> 		templates;
	public Dictionary<ThemeType, List<string>> 	jsonLookup;
	public Dictionary<BlockColor, BloxelProject>[] themes;

	public delegate void HandleParseComplete(Dictionary<BlockColor, BloxelProject>[] _themes);
	public event HandleParseComplete OnComplete;

	protected override void ThreadFunction() {
		isRunning = true;

		SetupThemeTemplates ();
	}

	protected override void OnFinished() {
		isRunning = false;

		if (OnComplete != null) {
			OnComplete(themes);
		}
	}

	void SetupThemeTemplates() {

		ThemeType[] _types = Enum.GetValues (typeof(ThemeType)) as ThemeType[];
		// themes[i] matches the i-th value from Enum.GetValues, which lists values in order of
		// their underlying numbers.
		themes = new Dictionary<BlockColor, BloxelProject>[_types.Length];

		for (int i = 0; i < _types.Length; i++) {

			themes [i] = ThemeDictionaryInit (_types [i]);

		}

	}

	Dictionary<BlockColor, BloxelProject> ThemeDictionaryInit (ThemeType type) {

		Dictionary<BlockColor, BloxelProject> _d = new Dictionary<BlockColor, BloxelProject> ();

		for (int i = 0; i < templates[type].Length; i++) {

			string _json = jsonLookup [type] [i];

			// Only the file name matters: a path ending in board_red.json splits on '_' into
			// "board" and "red.json", giving a BloxelBoard stored under Red.
			string[] _pathSplit = templates [type] [i].Split (new char[] {'/'});

			string _fileName = _pathSplit [_pathSplit.Length - 1];

			string[] _nameSplit = _fileName.Split (new char[] {'_'});

			BloxelProject _proj = null;

			// An unknown prefix leaves _proj null, and that null is still stored if the color part
			// matches.
			switch (_nameSplit [0]) {

			case "board":
				_proj = new BloxelBoard (_json, DataSource.JSONString);
				break;
			case "anim":
				_proj = new BloxelAnimation (_json, DataSource.JSONString);
				break;
			default:
				break;

			}

			// A name with no '_' has no second part and throws here. An unmatched color stores
			// nothing, and a repeated color overwrites the earlier entry.
			switch (_nameSplit[1]) {

			case "red.json":
				_d [BlockColor.Red] = _proj;
				break;
			case "orange.json" :
				_d[BlockColor.Orange] = _proj;
				break;
			case "yellow.json" :
				_d[BlockColor.Yellow] = _proj;
				break;
			case "green.json" :
				_d[BlockColor.Green] = _proj;
				break;
			case "blue.json" :
				_d[BlockColor.Blue] = _proj;
				break;
			case "purple.json" :
				_d[BlockColor.Purple] = _proj;
				break;
			case "pink.json" :
				_d[BlockColor.Pink] = _proj;
				break;
			case "white.json" :
				_d[BlockColor.White] = _proj;
				break;

			}

		}

		return _d;

	}

}
