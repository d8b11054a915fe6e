using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// Holds the tile material whose main texture is the palette: one texel per palette colour.
	/// </summary>
	public class ColorPalette : MonoBehaviour
	{
		public static ColorPalette instance;

		public Material defaultTileMaterial;

		void Awake()
		{
			instance = this;
		}
	}
}
