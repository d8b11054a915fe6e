namespace DiscoCapture
{
	/// <summary>
	/// Corner order of the sorted corner lists: top-left, then clockwise.
	/// </summary>
	public enum CornerDirection
	{
		TL,
		TR,
		BR,
		BL
	}
}
