/// <summary>
/// One project file to sync: its path on disk and its key in the account bucket.
/// </summary>
public class ProjectSyncInfo
{
	public string disk;
	public string s3;
}
