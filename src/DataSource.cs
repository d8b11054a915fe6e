/// <summary>
/// Where a project's data comes from when it is built from text.
/// </summary>
public enum DataSource {
	JSONString
}
