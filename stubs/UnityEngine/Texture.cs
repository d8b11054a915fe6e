// Stand-in for the Unity engine API: Texture, Texture2D (real pixels, row 0 at the bottom),
// RenderTexture (holds no pixels), WebCamTexture (the camera device, serving the host's image files).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point }
	public enum TextureWrapMode { Clamp }
	public enum RenderTextureFormat { ARGB32 }
	public enum RenderTextureReadWrite { Default }

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		int _width, _height;
		Color32[] _pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Resize(width, height, textureFormat, mipChain);
		}

		public override int width { get { return _width; } }
		public override int height { get { return _height; } }

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			_width = width;
			_height = height;
			this.format = format;
			_pixels = new Color32[width * height];
			return true;
		}

		// Keeps only what the format stores.
		Color32 Stored(Color32 c)
		{
			if (format == TextureFormat.Alpha8) return new Color32(0, 0, 0, c.a);
			if (format == TextureFormat.RGB24) c.a = 255;
			return c;
		}

		// Coordinates outside the texture are clamped, as with wrap mode Clamp.
		public void SetPixel(int x, int y, Color color) { _pixels[Index(x, y)] = Stored(color); }
		public Color GetPixel(int x, int y) { return _pixels[Index(x, y)]; }
		int Index(int x, int y) { return Mathf.Clamp(y, 0, _height - 1) * _width + Mathf.Clamp(x, 0, _width - 1); }

		public void SetPixels(Color[] colors) { SetPixels(0, 0, _width, _height, colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					_pixels[(y + j) * _width + x + i] = Stored(colors[j * blockWidth + i]);
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < _pixels.Length; i++) _pixels[i] = Stored(colors[i]);
		}

		public Color32[] GetPixels32() { return (Color32[])_pixels.Clone(); }

		// The pixels are used as they are set; there is no GPU copy to update.
		public void Apply() { }

		// The callers' textures are Alpha8: one byte a pixel.
		public void LoadRawTextureData(byte[] data)
		{
			for (int i = 0; i < _pixels.Length; i++)
				_pixels[i] = new Color32(0, 0, 0, data[i]);
		}

		// PNG or JPEG; the texture takes the image's size, RGBA32 when the image has alpha, else RGB24.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			bool alpha;
			var pixels = ImageFile.Decode(data, out w, out h, out alpha);
			if (pixels == null) return false;
			_width = w;
			_height = h;
			format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
			_pixels = pixels;
			return true;
		}

		public byte[] EncodeToPNG() { return Encode(true, 0); }
		public byte[] EncodeToJPG(int quality = 75) { return Encode(false, quality); }

		byte[] Encode(bool png, int quality)
		{
			bool alpha = png && format != TextureFormat.RGB24;
			int n = alpha ? 4 : 3;
			var data = new byte[_width * _height * n];
			for (int y = 0; y < _height; y++)
				for (int x = 0; x < _width; x++)
				{
					var c = _pixels[(_height - 1 - y) * _width + x];
					int o = (y * _width + x) * n;
					data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
					if (alpha) data[o + 3] = c.a;
				}
			var comp = alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;
			using (var stream = new MemoryStream())
			{
				var writer = new ImageWriter();
				if (png) writer.WritePng(data, _width, _height, comp, stream);
				else writer.WriteJpg(data, _width, _height, comp, stream, quality);
				return stream.ToArray();
			}
		}

		// The renderer is not rebuilt: a RenderTexture (or the screen) holds no pixels, so the
		// region reads as clear.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int j = 0; j < (int)source.height && destY + j < _height; j++)
				for (int i = 0; i < (int)source.width && destX + i < _width; i++)
					_pixels[(destY + j) * _width + destX + i] = Stored(new Color32(0, 0, 0, 0));
		}
	}

	static class ImageFile
	{
		// Decodes PNG/JPEG into pixels with row 0 at the bottom; null when the data is no image.
		internal static Color32[] Decode(byte[] data, out int width, out int height, out bool alpha)
		{
			width = height = 0;
			alpha = false;
			ImageResult image;
			try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return null; }
			width = image.Width;
			height = image.Height;
			alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
			var pixels = new Color32[width * height];
			var d = image.Data;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int o = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
				}
			return pixels;
		}
	}

	public class RenderTexture : Texture
	{
		readonly int _width, _height;
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
			: this(width, height, depth, format, RenderTextureReadWrite.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			_width = width;
			_height = height;
		}

		public override int width { get { return _width; } }
		public override int height { get { return _height; } }
		public bool Create() { return true; }
		public void Release() { }
	}

	public struct WebCamDevice
	{
		public string name { get; internal set; }
		public bool isFrontFacing { get; internal set; }
	}

	// The camera device: while playing, each frame serves the next of the host's image files.
	public class WebCamTexture : Texture
	{
		int _width, _height, _next;
		Color32[] _pixels;

		public static WebCamDevice[] devices
		{
			get { return new[] { new WebCamDevice { name = "Rear Camera", isFrontFacing = false } }; }
		}

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
		{
			this.deviceName = deviceName;
		}

		public string deviceName { get; set; }
		public bool isPlaying { get; private set; }
		public bool didUpdateThisFrame { get; private set; }
		public override int width { get { return _width; } }
		public override int height { get { return _height; } }

		public void Play()
		{
			if (isPlaying) return;
			isPlaying = true;
			EngineHost.webCams.Add(this);
		}

		public void Stop()
		{
			isPlaying = false;
			didUpdateThisFrame = false;
			EngineHost.webCams.Remove(this);
		}

		// Row 0 at the bottom, as the engine gives them.
		public Color32[] GetPixels32(Color32[] colors)
		{
			if (_pixels == null) return colors ?? new Color32[0];
			if (colors == null || colors.Length != _pixels.Length) colors = new Color32[_pixels.Length];
			Array.Copy(_pixels, colors, _pixels.Length);
			return colors;
		}

		// Called by the frame loop at the start of each frame.
		internal void NextFrame()
		{
			didUpdateThisFrame = false;
			var files = EngineHost.cameraImages;
			if (files.Length == 0) return;
			var path = files[_next % files.Length];
			_next++;
			int w, h;
			bool alpha;
			var pixels = ImageFile.Decode(File.ReadAllBytes(path), out w, out h, out alpha);
			if (pixels == null) return;
			_width = w;
			_height = h;
			_pixels = pixels;
			didUpdateThisFrame = true;
		}
	}
}
