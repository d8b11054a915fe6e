/// <summary>
/// The level themes. Each has its templates under Resources/Themes/&lt;name&gt;.
/// </summary>
public enum ThemeType {
	Default
}
