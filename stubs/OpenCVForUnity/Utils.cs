// Stand-in for OpenCV for Unity's Utils, handing on to the system's OpenCV 4.6: copies between Mats,
// arrays and engine textures. Mat row 0 is the top, texture row 0 the bottom, so rows are flipped;
// CV_8UC4 is RGBA, CV_8UC3 RGB, CV_8UC1 gray.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace OpenCVForUnity
{
	public static class Utils
	{
		public static void copyFromMat<T>(Mat mat, T[] array) where T : unmanaged
		{
			mat.copy(0, 0, MemoryMarshal.AsBytes(array.AsSpan()), false);
		}

		public static void copyToMat<T>(T[] array, Mat mat) where T : unmanaged
		{
			mat.copy(0, 0, MemoryMarshal.AsBytes(array.AsSpan()), true);
		}

		public static void matToTexture2D(Mat mat, Texture2D texture2D, Color32[] bufferColors)
		{
			int w = mat.cols(), h = mat.rows(), cn = mat.channels();
			Span<byte> px = MemoryMarshal.AsBytes(bufferColors.AsSpan());
			for (int y = 0; y < h; y++) {
				Span<byte> row = mat.buf.AsSpan(mat.offset + y * mat.step, w * cn);
				Span<byte> dst = px.Slice((h - 1 - y) * w * 4, w * 4);
				for (int x = 0; x < w; x++) {
					for (int k = 0; k < 3; k++) dst[x * 4 + k] = row[x * cn + (cn == 1 ? 0 : k)];
					dst[x * 4 + 3] = cn == 4 ? row[x * 4 + 3] : (byte)255;
				}
			}
			texture2D.SetPixels32(bufferColors);
			texture2D.Apply();
		}

		public static void fastMatToTexture2D(Mat mat, Texture2D texture2D)
		{
			matToTexture2D(mat, texture2D, new Color32[mat.total()]);
		}

		public static void fastTexture2DToMat(Texture2D texture2D, Mat mat)
		{
			toMat(texture2D.GetPixels32(), texture2D.width, texture2D.height, mat);
		}

		public static void webCamTextureToMat(WebCamTexture webCamTexture, Mat mat, Color32[] bufferColors)
		{
			toMat(webCamTexture.GetPixels32(bufferColors), webCamTexture.width, webCamTexture.height, mat);
		}

		// The Mat keeps its type, taking the texture's size; RGB(A) channels in order.
		static void toMat(Color32[] colors, int w, int h, Mat mat)
		{
			mat.create(h, w, mat.type());
			int cn = mat.channels();
			Span<byte> px = MemoryMarshal.AsBytes(colors.AsSpan());
			for (int y = 0; y < h; y++) {
				Span<byte> row = mat.buf.AsSpan(mat.offset + y * mat.step, w * cn);
				Span<byte> src = px.Slice((h - 1 - y) * w * 4, w * 4);
				for (int x = 0; x < w; x++)
					for (int k = 0; k < cn; k++) row[x * cn + k] = src[x * 4 + k];
			}
		}
	}
}
