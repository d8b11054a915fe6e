using System;

/// <summary>
/// A cell (column c, row r) on a grid. Compared by value, so it can key a dictionary.
/// </summary>
public struct GridLocation : IEquatable<GridLocation> {

	public static GridLocation InvalidLocation = new GridLocation(-1, -1);

	public int c;
	public int r;

	public GridLocation(int c, int r) {
		this.c = c;
		this.r = r;
	}

	public bool Equals(GridLocation other) {
		return c == other.c && r == other.r;
	}

	public override bool Equals(object obj) {
		return obj is GridLocation && Equals((GridLocation)obj);
	}

	public override int GetHashCode() {
		return c * 397 ^ r;
	}

	// Dictionary keys in saved projects are written as "c,r" and read back through this cast.
	public override string ToString() {
		return c + "," + r;
	}

	public static explicit operator GridLocation(string s) {
		string[] parts = s.Split(',');
		return new GridLocation(int.Parse(parts[0]), int.Parse(parts[1]));
	}
}
