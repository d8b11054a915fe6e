using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// Vertex and uv buffers shared by every 2D chunk, allocated once by their user; a chunk fills
	/// the front of them and copies that part into its mesh.
	/// </summary>
	public static class MeshData2D
	{
		public static Vector3[] vertices;
		public static Vector2[] uv;
	}
}
