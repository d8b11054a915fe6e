/*
 * Fills two UI images with one random 8x8 single-channel texture and zeroes two assigned atlas
 * textures at startup; a helper saves a blank square texture as a PNG.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;
using System.IO;
using System;

namespace PaletteLookup {
	public class ColorReplacementTest : MonoBehaviour {

		public RawImage originalImage;
		public RawImage colorReplacementImage;
		public Texture2D atlasTexture;
		public Texture2D atlasOverlfowTexture;

		void Awake()
		{
			originalImage.texture = CreateRandomGrayscaleTexture();

			// Both images share one texture object, so pixel changes to it show in both.
			colorReplacementImage.texture = originalImage.texture;

			// The buffer has one byte per pixel, matching one-byte formats such as Alpha8, and
			// every byte is zero.
			byte[] overflowPixels = new byte[atlasOverlfowTexture.width * atlasOverlfowTexture.height];
			atlasOverlfowTexture.LoadRawTextureData(overflowPixels);
			atlasOverlfowTexture.Apply();

			byte[] atlasPixels = new byte[atlasTexture.width * atlasTexture.height];
			atlasTexture.LoadRawTextureData(atlasPixels);
			atlasTexture.Apply();
		}

		void CreateAtlasTexture(int size, string name)
		{
			Texture2D atlasTexture = new Texture2D(size, size, TextureFormat.Alpha8, false);
			atlasTexture.filterMode = FilterMode.Point;
			atlasTexture.wrapMode = TextureWrapMode.Clamp;
			var bytes = atlasTexture.EncodeToPNG();
			// EncodeToPNG has already returned the bytes, so the texture can be released before
			// the file write.
			UnityEngine.Object.Destroy(atlasTexture);
			File.WriteAllBytes(Application.dataPath + "/PaletteLookup/Textures/" + name + ".png", bytes);
		}

		Texture2D CreateRandomGrayscaleTexture()
		{
			int width = 8;
			int height = 8;
			Texture2D texture = new Texture2D(width, height, TextureFormat.Alpha8, false);
			texture.filterMode = FilterMode.Point;
			texture.wrapMode = TextureWrapMode.Clamp;
			byte[] pixels = new byte[width * height];
			for (int i=0; i < pixels.Length; i++)
			{
				// The integer overload excludes its upper bound, so values run from 0 to 65.
				pixels[i] = (byte)UnityEngine.Random.Range(0, 66);
			}

			texture.LoadRawTextureData(pixels);
			texture.Apply();
			return texture;
		}
	}
}
