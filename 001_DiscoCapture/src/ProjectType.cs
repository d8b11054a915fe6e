namespace BloxelCreator
{
	/// <summary>
	/// The kinds of saved project, one per Bloxel project class.
	/// </summary>
	public enum ProjectType
	{
		Board,
		Animation,
		MegaBoard,
		Character,
		Brain,
		Level,
		Game
	}
}
