// Stand-in for UnityEngine's textures (engine not rebuilt): Texture, Texture2D (size and pixels kept; PNG written by
// EncodeToPNG and read back by LoadImage), RenderTexture, ImageConversion. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public GraphicsFormat graphicsFormat { get; protected set; } = GraphicsFormat.R8G8B8A8_SRGB;
	}

	public sealed class Texture2D : Texture
	{
		// Pixels are made on first use, bottom row first as in the engine.
		Color32[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; format = textureFormat; }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
		public Texture2D(int width, int height, GraphicsFormat format, int mipCount, TextureCreationFlags flags)
		{
			m_Width = width; m_Height = height; graphicsFormat = format; this.format = TextureFormat.RGBA32;
		}
		public TextureFormat format { get; private set; }
		public bool streamingMipmaps { get; set; }
		public int requestedMipmapLevel { get; set; }

		Color32[] Pixels => m_Pixels ??= new Color32[m_Width * m_Height];
		public void Reinitialize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = null; }
		public bool Resize(int width, int height) { Reinitialize(width, height); return true; }

		public void SetPixel(int x, int y, Color color) => Pixels[Index(x, y)] = color;
		int Index(int x, int y) => Math.Clamp(y, 0, m_Height - 1) * m_Width + Math.Clamp(x, 0, m_Width - 1);
		public Color[] GetPixels() { var p = Pixels; var r = new Color[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
		public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
		public void SetPixels(Color[] colors) { var p = Pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; }
		public void SetPixels32(Color32[] colors) { var p = Pixels; Array.Copy(colors, p, Math.Min(p.Length, colors.Length)); }
		/// <summary>
		/// Does nothing, since the pixels kept here are what is read back, unlike Unity, where
		/// Apply uploads them to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		/// <summary>
		/// Leaves the format and pixels unchanged, unlike Unity, which converts the texture to a
		/// compressed format.
		/// </summary>
		public void Compress(bool highQuality) { }
		/// <summary>Nothing is rendered, so the pixels read from the screen or a render texture stay blank.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

		// Packs the textures in rows (shelves) into this texture, returns each one's rectangle in 0..1 units.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
		{
			int w = 1, x = 0, y = 0, rowH = 0;
			var pos = new (int x, int y)[textures.Length];
			int maxW = 0;
			foreach (Texture2D t in textures) maxW = Math.Max(maxW, t.width + padding);
			int limit = Math.Max(maxW, Math.Min(maximumAtlasSize, NextPow2((int)Math.Ceiling(Math.Sqrt(Area(textures, padding))))));
			for (int i = 0; i < textures.Length; i++)
			{
				Texture2D t = textures[i];
				if (x + t.width > limit) { x = 0; y += rowH; rowH = 0; }
				pos[i] = (x, y);
				x += t.width + padding;
				rowH = Math.Max(rowH, t.height + padding);
				w = Math.Max(w, x);
			}
			// A texture wider than maximumAtlasSize is cut off at the atlas edge, and the height
			// is never capped, where Unity scales the textures down to fit the maximum size.
			int width = NextPow2(Math.Min(w, maximumAtlasSize)), height = NextPow2(Math.Max(1, y + rowH));
			Reinitialize(width, height);
			var rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				Texture2D t = textures[i];
				rects[i] = new Rect(pos[i].x / (float)width, pos[i].y / (float)height, t.width / (float)width, t.height / (float)height);
				if (t.m_Pixels == null) continue;
				for (int row = 0; row < t.height && pos[i].y + row < height; row++)
					for (int col = 0; col < t.width && pos[i].x + col < width; col++)
						Pixels[(pos[i].y + row) * width + pos[i].x + col] = t.m_Pixels[row * t.width + col];
			}
			return rects;
		}
		static long Area(Texture2D[] ts, int pad) { long a = 0; foreach (var t in ts) a += (long)(t.width + pad) * (t.height + pad); return a; }
		static int NextPow2(int v) { int p = 1; while (p < v) p <<= 1; return p; }

		// Raw bytes in the texture's own format (bottom row first); RGBA32 and ARGB32 are read, others leave the pixels blank.
		public void LoadRawTextureData(byte[] data)
		{
			var p = Pixels;
			if (format != TextureFormat.RGBA32 && format != TextureFormat.ARGB32) return;
			bool argb = format == TextureFormat.ARGB32;
			// Data shorter than the texture fills only the pixels it covers and leaves the rest as
			// they were, unlike Unity, which throws when too little data is given.
			for (int i = 0; i < p.Length && i * 4 + 3 < data.Length; i++)
			{
				int o = i * 4;
				p[i] = argb ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]) : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
			}
		}

		public byte[] EncodeToPNG() => Png.Encode(m_Width, m_Height, Pixels);
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		/// <summary>
		/// Reads only PNG with 8-bit RGB or RGBA and leaves the texture unchanged when decoding
		/// fails, unlike Unity, which also reads JPG.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (!Png.TryDecode(data, out int w, out int h, out Color32[] px)) return false;
			m_Width = w; m_Height = h; m_Pixels = px;
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
		public int depth { get; set; }
		/// <summary>
		/// Always makes a new texture, and ReleaseTemporary frees nothing, unlike Unity, which
		/// reuses released temporaries from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
		public static void ReleaseTemporary(RenderTexture temp) { }
		public void Release() { }
	}

	public static class ImageConversion
	{
		public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data, false);
		public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
		public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodeToPNG();
	}

	// PNG: 8-bit RGBA written; 8-bit RGB/RGBA, non-interlaced, read (all five row filters).
	internal static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] s_Crc;

		internal static byte[] Encode(int w, int h, Color32[] px)
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + w * 4];
				for (int y = h - 1; y >= 0; y--)
				{
					for (int x = 0; x < w; x++)
					{
						Color32 c = px[y * w + x];
						int o = 1 + x * 4;
						row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b; row[o + 3] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			var ms = new MemoryStream();
			ms.Write(Signature, 0, 8);
			var ihdr = new byte[13];
			WriteBE(ihdr, 0, (uint)w); WriteBE(ihdr, 4, (uint)h);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(ms, "IHDR", ihdr);
			Chunk(ms, "IDAT", raw.ToArray());
			Chunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}

		internal static bool TryDecode(byte[] data, out int w, out int h, out Color32[] px)
		{
			w = h = 0; px = null;
			try
			{
				if (data == null || data.Length < 8) return false;
				for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
				int pos = 8, colorType = -1, bits = 0, interlace = 0;
				var idat = new MemoryStream();
				while (pos + 8 <= data.Length)
				{
					int len = (int)ReadBE(data, pos);
					string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
					int body = pos + 8;
					if (type == "IHDR") { w = (int)ReadBE(data, body); h = (int)ReadBE(data, body + 4); bits = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12]; }
					else if (type == "IDAT") idat.Write(data, body, len);
					else if (type == "IEND") break;
					pos = body + len + 4;
				}
				if (bits != 8 || interlace != 0 || (colorType != 6 && colorType != 2) || w <= 0 || h <= 0) return false;
				int bpp = colorType == 6 ? 4 : 3, stride = w * bpp;
				idat.Position = 0;
				var inflated = new MemoryStream();
				using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(inflated);
				byte[] buf = inflated.ToArray();
				if (buf.Length < h * (stride + 1)) return false;
				var prev = new byte[stride];
				var cur = new byte[stride];
				px = new Color32[w * h];
				for (int y = 0; y < h; y++)
				{
					int f = buf[y * (stride + 1)];
					Array.Copy(buf, y * (stride + 1) + 1, cur, 0, stride);
					for (int i = 0; i < stride; i++)
					{
						int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
						int add = f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
						cur[i] = (byte)(cur[i] + add);
					}
					int dst = (h - 1 - y) * w;
					for (int x = 0; x < w; x++)
						px[dst + x] = new Color32(cur[x * bpp], cur[x * bpp + 1], cur[x * bpp + 2], bpp == 4 ? cur[x * bpp + 3] : (byte)255);
					(prev, cur) = (cur, prev);
				}
				return true;
			}
			catch (Exception) { px = null; return false; }
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static void Chunk(Stream s, string type, byte[] body)
		{
			var head = new byte[8];
			WriteBE(head, 0, (uint)body.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFFu;
			var tail = new byte[4];
			WriteBE(tail, 0, crc);
			s.Write(tail, 0, 4);
		}

		static uint Crc(uint crc, byte[] b, int off, int len)
		{
			if (s_Crc == null)
			{
				var t = new uint[256];
				for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
				s_Crc = t;
			}
			for (int i = off; i < off + len; i++) crc = s_Crc[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}

		static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static uint ReadBE(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
	}
}

namespace UnityEngine.Experimental.Rendering
{
	public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4 }
	public enum TextureCreationFlags { None = 0, MipChain = 1 }
}
