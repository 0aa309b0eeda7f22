// Stand-in for the engine's textures and sprites: Texture2D decodes and encodes through SkiaSharp
// (bytes that are no image give the engine's 8x8 placeholder); the screen is blank, so ReadPixels
// reads black; WebCamTexture plays a device from a list the host's part sets; AudioClip is plain.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		int w, h;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = width; h = height; this.format = format;
			pixels = new Color32[w * h];
		}
		public override int width { get => w; set { } }
		public override int height { get => h; set { } }

		/// <summary>Decodes PNG or JPEG bytes; false (and the size unchanged) when they are no image.</summary>
		public bool LoadImage(byte[] data)
		{
			SKBitmap decoded = null;
			try { decoded = data == null || data.Length == 0 ? null : SKBitmap.Decode(data); }
			catch (ArgumentNullException) { } // SkiaSharp throws when no codec knows the bytes
			using (SKBitmap bmp = decoded)
			{
				if (bmp == null) return false;
				w = bmp.Width; h = bmp.Height;
				pixels = new Color32[w * h];
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
					{
						SKColor c = bmp.GetPixel(x, h - 1 - y);
						pixels[y * w + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
					}
				return true;
			}
		}
		public bool LoadImage(byte[] data, bool markNonReadable) => LoadImage(data);

		// The engine shows an 8x8 question-mark texture for bytes that are no image.
		internal void LoadImageOrPlaceholder(byte[] data)
		{
			if (LoadImage(data)) return;
			w = 8; h = 8;
			pixels = new Color32[64];
			for (int i = 0; i < 64; i++) pixels[i] = new Color32(255, 0, 255, 255);
		}

		public Color[] GetPixels() { var r = new Color[pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = pixels[i]; return r; }
		public Color[] GetPixels(int x, int y, int bw, int bh)
		{
			var r = new Color[bw * bh];
			for (int j = 0; j < bh; j++) for (int i = 0; i < bw; i++) r[j * bw + i] = pixels[(y + j) * w + x + i];
			return r;
		}
		public Color32[] GetPixels32() => (Color32[])pixels.Clone();
		public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = c; }
		public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public void Resize(int width, int height) { w = width; h = height; pixels = new Color32[w * h]; }
		/// <summary>Reads from the screen, which the stand-in never draws: black, opaque.</summary>
		public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public void Compress(bool highQuality) { }

		SKBitmap ToBitmap()
		{
			var bmp = new SKBitmap(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					bmp.SetPixel(x, h - 1 - y, new SKColor(c.r, c.g, c.b, c.a));
				}
			return bmp;
		}
		byte[] Encode(SKEncodedImageFormat f, int quality)
		{
			using (SKBitmap bmp = ToBitmap())
			using (SKImage img = SKImage.FromBitmap(bmp))
			using (SKData d = img.Encode(f, quality))
				return d.ToArray();
		}
		public byte[] EncodeToPNG() => Encode(SKEncodedImageFormat.Png, 100);
		public byte[] EncodeToJPG() => Encode(SKEncodedImageFormat.Jpeg, 75);
		public byte[] EncodeToJPG(int quality) => Encode(SKEncodedImageFormat.Jpeg, quality);
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Vector4 border { get; private set; }
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			if (texture == null) throw new ArgumentNullException(nameof(texture));
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
		}
		/// <summary>A sprite asset of the given size, as a scene would reference one (for the host's part).</summary>
		public static Sprite Placeholder(string name, int width = 4, int height = 4)
		{
			var t = new Texture2D(width, height) { name = name };
			return Create(t, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
		}
	}

	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 extents => size * 0.5f;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
	}

	public struct WebCamDevice
	{
		public string name { get; set; }
		public bool isFrontFacing { get; set; }
	}

	/// <summary>A camera feed: plays the named device of the list the host's part sets; no frames are drawn.</summary>
	public class WebCamTexture : Texture
	{
		public static readonly List<WebCamDevice> Devices = new List<WebCamDevice>();
		public static WebCamDevice[] devices => Devices.ToArray();
		public string deviceName { get; set; }
		public int requestedWidth { get; set; }
		public int requestedHeight { get; set; }
		public float requestedFPS { get; set; }
		public bool isPlaying { get; private set; }
		public int videoRotationAngle { get; set; }
		public bool videoVerticallyMirrored { get; set; }
		public bool didUpdateThisFrame => isPlaying;

		public WebCamTexture() { width = 640; height = 480; }
		public WebCamTexture(string deviceName) : this() { this.deviceName = deviceName; }
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName) { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(deviceName, requestedWidth, requestedHeight) { this.requestedFPS = requestedFPS; }
		public WebCamTexture(int requestedWidth, int requestedHeight) : this() { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }
		public void Play() { if (deviceName == null && Devices.Count > 0) deviceName = Devices[0].name; isPlaying = true; }
		public void Pause() => isPlaying = false;
		public void Stop() => isPlaying = false;
		public Color32[] GetPixels32() => new Color32[width * height];
	}

	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
		public int samples { get; set; }
		public int channels { get; set; } = 2;
		public int frequency { get; set; } = 44100;
		internal static AudioClip FromFile(string url) => new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).LocalPath : url) };
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
	}
}
