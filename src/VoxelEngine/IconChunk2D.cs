/*
 * Builds the flat mesh of an Icon and rebuilds it after each cell change. InitWithIcon and
 * UpdateBlockAtLocation store or edit the model, then call BuildMesh, which writes four vertices
 * per filled cell into the shared MeshData2D buffers and copies that front part, plus matching
 * quadTriangles, into mesh. The mesh must be assigned, and VoxelGeometryManager.InitForIconEditor
 * must have run, before either call.
 */
using System;
using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// The flat mesh of an icon: one unit quad per filled cell at (c, r), its uvs on the centre of
	/// the cell's palette texel.
	/// </summary>
	public class IconChunk2D
	{
		public Mesh mesh { get; set; }
		public Icon iconDataModel;

		public void InitWithIcon(Icon icon)
		{
			iconDataModel = icon;
			BuildMesh();
		}

		public void UpdateBlockAtLocation(int c, int r, GridLocation paletteLocation)
		{
			// Cells are stored row by row; in a 13-wide icon, cell (2, 1) is index 15.
			iconDataModel.paletteCoordinates[r * iconDataModel.iconDimensionX + c] = paletteLocation;
			BuildMesh();
		}

		private void BuildMesh()
		{
			Vector2 texel = VoxelGeometryManager.instance.paletteTexelSize;
			int v = 0;
			for (int i = 0; i < iconDataModel.paletteCoordinates.Length; i++)
			{
				GridLocation p = iconDataModel.paletteCoordinates[i];
				// Empty cells add no quad, so v counts only filled cells.
				if (p.Equals(GridLocation.InvalidLocation))
					continue;

				int c = i % iconDataModel.iconDimensionX, r = i / iconDataModel.iconDimensionX;
				// Samples the texel's centre; palette cell (3, 0) on a 16-texel-wide palette gives
				// u = 3.5 / 16.
				var uv = new Vector2((p.c + 0.5f) * texel.x, (p.r + 0.5f) * texel.y);
				MeshData2D.vertices[v] = new Vector3(c, r, 0);
				MeshData2D.vertices[v + 1] = new Vector3(c + 1, r, 0);
				MeshData2D.vertices[v + 2] = new Vector3(c + 1, r + 1, 0);
				MeshData2D.vertices[v + 3] = new Vector3(c, r + 1, 0);
				for (int k = 0; k < 4; k++)
					MeshData2D.uv[v + k] = uv;
				v += 4;
			}

			var vertices = new Vector3[v];
			var uvs = new Vector2[v];
			// Each quad needs 6 indices, and quadTriangles repeats per quad, so its first v / 4 *
			// 6 entries index exactly the v copied vertices.
			var triangles = new int[v / 4 * 6];
			Array.Copy(MeshData2D.vertices, vertices, v);
			Array.Copy(MeshData2D.uv, uvs, v);
			Array.Copy(VoxelGeometryManager.instance.quadTriangles, triangles, triangles.Length);

			// Clearing first keeps the old triangles from pointing past a shorter new vertex
			// array.
			mesh.Clear();
			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles;
		}
	}
}
