namespace BloxelCreator
{
	/// <summary>
	/// The kind of a project picker; UIProjectPicker only declares a field of this type.
	/// </summary>
	public enum ProjectType
	{
	}
}
