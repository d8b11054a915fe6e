/// <summary>
/// The colour of one block on the board. The first seven follow the hue references of the
/// classifier; Blank is an empty cell.
/// </summary>
public enum BlockColor
{
	Red,
	Orange,
	Yellow,
	Green,
	Blue,
	Purple,
	Pink,
	White,
	Blank
}
