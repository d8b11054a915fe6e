namespace DiscoCapture
{
	/// <summary>
	/// The board's geometry in one length unit: a cube face is 20 units, cubes are 6.5 units apart,
	/// so the grid (13 cubes, 12 gutters) is 338 units wide, and a plain border of 31 units runs
	/// around it. Distances from the centre are taken along the half side. The padded warp of the
	/// capture (centre to grid corner + 6.5) thus reaches one gutter beyond the grid, which is where
	/// ColorClassifier puts its first cell.
	/// </summary>
	public class DiscoGameBoard
	{
		public float cubeUnits = 20f;
		public float cubeGutter = 6.5f;
		public float borderUnits = 31f;

		public float gridWidth()
		{
			return 13 * cubeUnits + 12 * cubeGutter;
		}

		public float centerToGridCorner()
		{
			return gridWidth() * 0.5f;
		}

		public float centerToCorner()
		{
			return centerToGridCorner() + borderUnits;
		}
	}
}
