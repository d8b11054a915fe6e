using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// The palette colour the icon editor paints with.
	/// </summary>
	public class IconColorSelector : MonoBehaviour
	{
		public static IconColorSelector instance;

		public GridLocation currentPaletteChoice;

		void Awake()
		{
			instance = this;
		}
	}
}
