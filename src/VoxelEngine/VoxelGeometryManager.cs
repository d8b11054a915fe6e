using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// Geometry the chunks share: the triangle list of the quads that fit the shared vertex buffer,
	/// and the uv size of one palette texel (a palette coordinate is a texel of the palette
	/// texture, the default tile material's main texture).
	/// </summary>
	public class VoxelGeometryManager : MonoBehaviour
	{
		public static VoxelGeometryManager instance;

		public int[] quadTriangles;
		public Vector2 paletteTexelSize;

		void Awake()
		{
			instance = this;
		}

		public void InitForIconEditor()
		{
			Texture palette = ColorPalette.instance.defaultTileMaterial.mainTexture;
			paletteTexelSize = new Vector2(1f / palette.width, 1f / palette.height);

			// Four vertices per quad, two triangles each: 0 2 1 and 0 3 2 (clockwise, facing -z).
			int quadCount = MeshData2D.vertices.Length / 4;
			quadTriangles = new int[quadCount * 6];
			for (int q = 0; q < quadCount; q++)
			{
				int v = q * 4, t = q * 6;
				quadTriangles[t] = v;
				quadTriangles[t + 1] = v + 2;
				quadTriangles[t + 2] = v + 1;
				quadTriangles[t + 3] = v;
				quadTriangles[t + 4] = v + 3;
				quadTriangles[t + 5] = v + 2;
			}
		}
	}
}
