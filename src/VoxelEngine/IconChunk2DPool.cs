using System.Collections.Generic;
using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// Chunks made in advance (poolSize of them); Spawn takes one, or makes one when none is left.
	/// </summary>
	public class IconChunk2DPool : MonoBehaviour
	{
		public static IconChunk2DPool instance;

		public int poolSize;
		private Stack<IconChunk2D> _pool;

		void Awake()
		{
			instance = this;
			_pool = new Stack<IconChunk2D>(poolSize);
			for (int i = 0; i < poolSize; i++)
				_pool.Push(new IconChunk2D());
		}

		public IconChunk2D Spawn()
		{
			return _pool.Count > 0 ? _pool.Pop() : new IconChunk2D();
		}
	}
}
