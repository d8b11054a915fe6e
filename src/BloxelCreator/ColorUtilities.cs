using System;
using System.Collections.Generic;
using UnityEngine;

namespace BloxelCreator
{
	/// <summary>
	/// Colour conversions. A PaletteColor is named Name_R_G_B, so its colour is read from its name.
	/// </summary>
	public static class ColorUtilities
	{
		/// <summary>
		/// The palette colour of each block colour (Blank has none): the one with the block's RGB in
		/// ColorVisualizer.blockColorArrayRGB.
		/// </summary>
		public static Dictionary<BlockColor, PaletteColor> blockColorToPaletteColor = BuildBlockColorMap();

		public static Color PaletteColorToUnityColor(PaletteColor paletteColor)
		{
			string[] parts = paletteColor.ToString().Split('_');
			return new Color32(byte.Parse(parts[1]), byte.Parse(parts[2]), byte.Parse(parts[3]), 255);
		}

		static Dictionary<BlockColor, PaletteColor> BuildBlockColorMap()
		{
			Dictionary<BlockColor, PaletteColor> map = new Dictionary<BlockColor, PaletteColor>();
			for (BlockColor blockColor = BlockColor.Red; blockColor < BlockColor.Blank; blockColor++)
			{
				Color32 rgb = ColorVisualizer.blockColorArrayRGB[(byte)blockColor];
				foreach (PaletteColor paletteColor in Enum.GetValues(typeof(PaletteColor)))
				{
					Color32 candidate = PaletteColorToUnityColor(paletteColor);
					if (candidate.r == rgb.r && candidate.g == rgb.g && candidate.b == rgb.b)
					{
						map[blockColor] = paletteColor;
						break;
					}
				}
			}
			return map;
		}
	}
}
