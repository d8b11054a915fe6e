using UnityEngine;

/// <summary>
/// App settings kept in PlayerPrefs.
/// </summary>
public class PrefsManager
{
	public static readonly PrefsManager instance = new PrefsManager();

	/// <summary>
	/// When the capture data was last fetched, in Unix seconds; empty before the first fetch.
	/// </summary>
	public string captureVersion {
		get { return PlayerPrefs.GetString("captureVersion"); }
		set { PlayerPrefs.SetString("captureVersion", value); }
	}
}
