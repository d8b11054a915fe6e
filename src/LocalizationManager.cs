/// <summary>
/// Texts in the user's language by key. There are no translations here, so every key gives the
/// caller's default text.
/// </summary>
public class LocalizationManager
{
	static readonly LocalizationManager _instance = new LocalizationManager();

	public static LocalizationManager getInstance()
	{
		return _instance;
	}

	public string getLocalizedText(string key, string defaultText)
	{
		return defaultText;
	}
}
