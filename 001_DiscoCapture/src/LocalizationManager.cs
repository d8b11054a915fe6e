using System.Collections.Generic;

/// <summary>
/// Texts in the user's language by key; a key with no text gives the caller's default text.
/// </summary>
public class LocalizationManager
{
	static LocalizationManager _instance;

	public Dictionary<string, string> localizedText = new Dictionary<string, string>();

	public static LocalizationManager getInstance()
	{
		if (_instance == null)
		{
			_instance = new LocalizationManager();
		}
		return _instance;
	}

	public string getLocalizedText(string key, string defaultText)
	{
		string text;
		return localizedText.TryGetValue(key, out text) ? text : defaultText;
	}
}
