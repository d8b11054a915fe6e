using System;
using System.IO;
using DiscoCapture;
using UnityEngine;

/// <summary>
/// Draws a photo, 640x480 unless told, of a board (DiscoGameBoard's geometry) lying square on a
/// table: dark board, cube faces in the block colours, darker holes for blanks, camera-like noise.
/// </summary>
static class BoardPhoto
{
	static readonly Color32 Table = new Color32(176, 170, 160, 255);
	static readonly Color32 Board = new Color32(62, 62, 66, 255);
	static readonly Color32 Hole = new Color32(28, 28, 31, 255);

	/// <summary>
	/// A board with every colour: blocks[col, row], row 0 at the bottom as in ColorClassifier.
	/// </summary>
	public static BlockColor[,] Pattern()
	{
		BlockColor[,] blocks = new BlockColor[13, 13];
		for (int col = 0; col < 13; col++)
			for (int row = 0; row < 13; row++)
				blocks[col, row] = (BlockColor)((col * 5 + row * 3 + col * row) % 9);
		return blocks;
	}

	/// <summary>
	/// Writes the photo as PNG; without blocks, the table alone.
	/// </summary>
	public static string Write(string path, BlockColor[,] blocks, int seed = 1, float pixelsPerUnit = 0.8f, int width = 640, int height = 480)
	{
		DiscoGameBoard board = new DiscoGameBoard();
		float half = board.centerToCorner(), grid = board.centerToGridCorner(), pitch = board.cubeUnits + board.cubeGutter;
		System.Random random = new System.Random(seed);
		Color32[] pixels = new Color32[width * height];
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				float r = 0, g = 0, b = 0;
				// 2x2 samples per pixel soften the edges as a lens does.
				for (int s = 0; s < 4; s++) {
					float u = (x + 0.25f + 0.5f * (s % 2) - width / 2f) / pixelsPerUnit;
					float v = (y + 0.25f + 0.5f * (s / 2) - height / 2f) / pixelsPerUnit;
					Color32 c = Table;
					if (blocks != null && Math.Abs(u) < half && Math.Abs(v) < half) {
						c = Board;
						int col = (int)Math.Floor((u + grid) / pitch), rowFromTop = (int)Math.Floor((v + grid) / pitch);
						if (col >= 0 && col < 13 && rowFromTop >= 0 && rowFromTop < 13
							&& u + grid - col * pitch < board.cubeUnits && v + grid - rowFromTop * pitch < board.cubeUnits) {
							BlockColor block = blocks[col, 12 - rowFromTop];
							c = block == BlockColor.Blank ? Hole : block == BlockColor.White ? new Color32(238, 238, 236, 255) : (Color32)ColorVisualizer.blockColorArrayRGB[(int)block];
						}
					}
					r += c.r; g += c.g; b += c.b;
				}
				// Texture rows run bottom-up.
				pixels[(height - 1 - y) * width + x] = new Color32(Noisy(r / 4, random), Noisy(g / 4, random), Noisy(b / 4, random), 255);
			}
		}
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		texture.SetPixels32(pixels);
		File.WriteAllBytes(path, texture.EncodeToPNG());
		return path;
	}

	static byte Noisy(float value, System.Random random)
	{
		double gauss = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
		return (byte)Math.Clamp(Math.Round(value + 4 * gauss), 0, 255);
	}
}
