// Engine stand-in: Texture, Texture2D (its pixels are real data), RenderTexture and Sprite. Nothing is
// uploaded or drawn; Apply only marks the pixels as applied.
using System;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public class Texture : Object
	{
		protected int w, h;

		protected Texture() { }

		public virtual int width { get => w; set => w = value; }
		public virtual int height { get => h; set => h = value; }
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		Color[] pixels = new Color[0];
		byte[] encoded;

		Texture2D() { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			w = Math.Max(0, width); h = Math.Max(0, height);
			format = textureFormat;
			mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) : 1;
			pixels = new Color[w * h];
		}

		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		public int mipmapCount { get; private set; } = 1;
		public override int width { get => w; set { } }
		public override int height { get => h; set { } }

		int Wrap(int v, int size)
		{
			if (size <= 0) return 0;
			switch (wrapMode)
			{
				case TextureWrapMode.Clamp: return Mathf.Clamp(v, 0, size - 1);
				case TextureWrapMode.Mirror:
					int p = ((v % (2 * size)) + 2 * size) % (2 * size);
					return p < size ? p : 2 * size - 1 - p;
				case TextureWrapMode.MirrorOnce: v = Math.Abs(v + (v < 0 ? 1 : 0)); return Math.Min(v, size - 1);
				default: return ((v % size) + size) % size;
			}
		}

		/// What the format can store: 8-bit channels are rounded, formats without alpha read alpha 1.
		Color Store(Color c)
		{
			switch (format)
			{
				case TextureFormat.RHalf: case TextureFormat.RGHalf: case TextureFormat.RGBAHalf:
				case TextureFormat.RFloat: case TextureFormat.RGFloat: case TextureFormat.RGBAFloat:
					return c;
			}
			Color q = (Color32)c;
			if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565 || format == TextureFormat.DXT1) q.a = 1f;
			return q;
		}

		public Color GetPixel(int x, int y) => w == 0 || h == 0 ? Color.clear : pixels[Wrap(y, h) * w + Wrap(x, w)];

		public Color[] GetPixels() => (Color[])pixels.Clone();
		/// <summary>
		/// The mip level is ignored and the full-size pixels are returned, while Unity returns the
		/// pixels of the requested mip level.
		/// </summary>
		public Color[] GetPixels(int miplevel) => GetPixels();

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					block[j * blockWidth + i] = pixels[(y + j) * w + x + i];
			return block;
		}

		public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);
		/// <summary>
		/// Writes to any mip level other than 0 are dropped here, while Unity writes them to that
		/// level.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					pixels[(y + j) * w + x + i] = Store(colors[j * blockWidth + i]);
		}

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		public bool Resize(int width, int height)
		{
			w = Math.Max(0, width); h = Math.Max(0, height);
			pixels = new Color[w * h];
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.format = format;
			return Resize(width, height);
		}

		/// Keeps the bytes; a PNG's size is read from its header. No pixels are decoded.
		public bool LoadImage(byte[] data) => LoadImage(data, false);

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0) return false;
			encoded = (byte[])data.Clone();
			// Bytes that are not a PNG, JPEG included, still return true and leave the size and
			// pixels as they were; Unity decodes JPEG too and returns false for data it cannot
			// read.
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				int pw = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				int ph = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
				Resize(pw, ph);
			}
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		RenderTexture() { }

		public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }

		public static RenderTexture active { get; set; }
		public int depth { get; set; }

		public bool Create() => true;
	}

	public sealed class Sprite : Object
	{
		Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { texture = texture, rect = rect, pivot = pivot * new Vector2(rect.width, rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
	}
}
