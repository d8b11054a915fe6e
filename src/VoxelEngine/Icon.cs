using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// A grid of palette coordinates, row by row from the bottom (index r * iconDimensionX + c); an
	/// empty cell holds GridLocation.InvalidLocation. Saved as JSON in the editor's icon folder.
	/// </summary>
	public class Icon
	{
		public int iconDimensionX;
		public int iconDimensionY;
		public GridLocation[] paletteCoordinates;

		public Icon(int iconDimensionX, int iconDimensionY)
		{
			this.iconDimensionX = iconDimensionX;
			this.iconDimensionY = iconDimensionY;
			paletteCoordinates = new GridLocation[iconDimensionX * iconDimensionY];
			for (int i = 0; i < paletteCoordinates.Length; i++)
				paletteCoordinates[i] = GridLocation.InvalidLocation;
		}

		private static string PathFor(string fileName, string extension)
		{
			return Application.persistentDataPath + IconEditor.iconDirectoryPath + fileName + extension;
		}

		public void SaveToJson(string fileName, out bool isNewFile)
		{
			string path = PathFor(fileName, ".json");
			isNewFile = !File.Exists(path);
			File.WriteAllText(path, JsonConvert.SerializeObject(this));
		}

		/// <summary>
		/// Null when there is no such icon.
		/// </summary>
		public static Icon LoadFromJson(string fileName)
		{
			string path = PathFor(fileName, ".json");
			if (!File.Exists(path))
				return null;

			return JsonConvert.DeserializeObject<Icon>(File.ReadAllText(path));
		}

		/// <summary>
		/// Reads fileName.bytes: the two dimensions, then each cell's palette column and row, all as
		/// 32-bit integers. Null when there is no such icon.
		/// </summary>
		public static Icon LoadFromBinary(string fileName)
		{
			string path = PathFor(fileName, ".bytes");
			if (!File.Exists(path))
				return null;

			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				var icon = new Icon(reader.ReadInt32(), reader.ReadInt32());
				for (int i = 0; i < icon.paletteCoordinates.Length; i++)
					icon.paletteCoordinates[i] = new GridLocation(reader.ReadInt32(), reader.ReadInt32());
				return icon;
			}
		}
	}
}
