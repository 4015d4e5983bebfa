// Stand-in for the Unity engine (UnityEngine): Texture2D, TextureFormat (pixels kept in memory, PNG through Hjg.Pngcs)
using System;
using System.IO;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		RGBA4444 = 13,
		BGRA32 = 14,
	}

	/// A texture that keeps its pixels (level 0) as Color32, bottom row first, quantised to its format.
	/// A new texture is transparent black. Non-readable textures (Apply(.., true)) still answer GetPixels.
	public class Texture2D : Texture
	{
		Color32[] m_Pixels;
		TextureFormat m_Format;
		bool m_MipChain;
		bool m_Readable = true;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			if (width < 0 || height < 0) {
				throw new ArgumentException("Texture2D: width and height must not be negative");
			}
			m_Width = width;
			m_Height = height;
			m_Format = format;
			m_MipChain = mipmap;
			m_Pixels = new Color32[width * height];
		}

		public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D.width is read-only: use Resize"); } }
		public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D.height is read-only: use Resize"); } }

		public bool isReadable { get { return m_Readable; } }

		// -- pixels --

		public Color32[] GetPixels32() { return GetPixels32(0); }

		/// <summary>
		/// Any miplevel answers the level 0 pixels here, unlike Unity, which returns the smaller
		/// array of the level asked for.
		/// </summary>
		public Color32[] GetPixels32(int miplevel)
		{
			return (Color32[])m_Pixels.Clone();
		}

		public void SetPixels32(Color32[] colors) { SetPixels32(colors, 0); }

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			SetPixels32(0, 0, m_Width, m_Height, colors, miplevel);
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel)
		{
			CheckBlock(x, y, blockWidth, blockHeight, colors == null ? -1 : colors.Length);
			// A block for any other mip level is checked against the level 0 size and then
			// dropped, whereas Unity writes it into that level.
			if (miplevel != 0) return;
			for (int j = 0; j < blockHeight; j++) {
				for (int i = 0; i < blockWidth; i++) {
					m_Pixels[(y + j) * m_Width + x + i] = Quantize(colors[j * blockWidth + i]);
				}
			}
		}

		public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height, 0); }

		/// <summary>
		/// The miplevel argument is ignored and level 0 is read, unlike Unity, which reads the
		/// level asked for.
		/// </summary>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
		{
			CheckBlock(x, y, blockWidth, blockHeight, blockWidth * blockHeight);
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) {
				for (int i = 0; i < blockWidth; i++) {
					result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
				}
			}
			return result;
		}

		/// The pixel at (x, y), outside the texture as the wrap mode says.
		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return Color.clear;
			return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		}

		/// Bilinear sample at normalised (u, v), texel centres at (i + 0.5) / size.
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color c00 = GetPixel(x0, y0), c10 = GetPixel(x0 + 1, y0);
			Color c01 = GetPixel(x0, y0 + 1), c11 = GetPixel(x0 + 1, y0 + 1);
			return Color.Lerp(Color.Lerp(c00, c10, tx), Color.Lerp(c01, c11, tx), ty);
		}

		int Wrap(int i, int size)
		{
			switch (wrapMode) {
			case TextureWrapMode.Clamp:
				return i < 0 ? 0 : (i >= size ? size - 1 : i);
			case TextureWrapMode.Mirror:
			case TextureWrapMode.MirrorOnce: {
				int p = ((i % (2 * size)) + 2 * size) % (2 * size);
				return p < size ? p : 2 * size - 1 - p;
			}
			default:
				return ((i % size) + size) % size;
			}
		}

		void CheckBlock(int x, int y, int w, int h, int length)
		{
			if (length < 0) throw new ArgumentNullException("colors");
			if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height) {
				throw new ArgumentException("Texture2D: the block (" + x + ", " + y + ", " + w + ", " + h + ") is outside the " + m_Width + "x" + m_Height + " texture");
			}
			if (length < w * h) {
				throw new ArgumentException("Texture2D: the array must hold at least " + (w * h) + " pixels, it holds " + length);
			}
		}

		/// What the format can hold of a colour.
		Color32 Quantize(Color32 c)
		{
			switch (m_Format) {
			case TextureFormat.RGB24:
				return new Color32(c.r, c.g, c.b, 255);
			case TextureFormat.Alpha8:
				return new Color32(255, 255, 255, c.a);
			case TextureFormat.RGBA4444:
			case TextureFormat.ARGB4444:
				return new Color32(Expand4(To4(c.r)), Expand4(To4(c.g)), Expand4(To4(c.b)), Expand4(To4(c.a)));
			case TextureFormat.RGB565:
				return new Color32(Expand5(To5(c.r)), Expand6(To6(c.g)), Expand5(To5(c.b)), 255);
			default:
				return c;
			}
		}

		static int To4(byte v) { return (v * 15 + 127) / 255; }
		static int To5(byte v) { return (v * 31 + 127) / 255; }
		static int To6(byte v) { return (v * 63 + 127) / 255; }
		static byte Expand4(int v) { return (byte)(v * 17); }
		static byte Expand5(int v) { return (byte)((v << 3) | (v >> 2)); }
		static byte Expand6(int v) { return (byte)((v << 2) | (v >> 4)); }

		// -- raw data --

		static int BytesPerPixel(TextureFormat format)
		{
			switch (format) {
			case TextureFormat.Alpha8: return 1;
			case TextureFormat.ARGB4444:
			case TextureFormat.RGBA4444:
			case TextureFormat.RGB565: return 2;
			case TextureFormat.RGB24: return 3;
			default: return 4;
			}
		}

		/// Level 0 in the format's byte layout, bottom row first:
		/// RGBA32 r,g,b,a; ARGB32 a,r,g,b; BGRA32 b,g,r,a; RGB24 r,g,b; Alpha8 a;
		/// RGBA4444 ushort little endian r<<12|g<<8|b<<4|a; ARGB4444 a<<12|r<<8|g<<4|b; RGB565 r<<11|g<<5|b.
		public byte[] GetRawTextureData()
		{
			int bpp = BytesPerPixel(m_Format);
			var data = new byte[m_Pixels.Length * bpp];
			for (int i = 0, o = 0; i < m_Pixels.Length; i++, o += bpp) {
				Color32 c = m_Pixels[i];
				int v;
				switch (m_Format) {
				case TextureFormat.Alpha8:
					data[o] = c.a;
					break;
				case TextureFormat.RGB24:
					data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
					break;
				case TextureFormat.ARGB32:
					data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b;
					break;
				case TextureFormat.BGRA32:
					data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a;
					break;
				case TextureFormat.RGBA4444:
					v = (To4(c.r) << 12) | (To4(c.g) << 8) | (To4(c.b) << 4) | To4(c.a);
					data[o] = (byte)v; data[o + 1] = (byte)(v >> 8);
					break;
				case TextureFormat.ARGB4444:
					v = (To4(c.a) << 12) | (To4(c.r) << 8) | (To4(c.g) << 4) | To4(c.b);
					data[o] = (byte)v; data[o + 1] = (byte)(v >> 8);
					break;
				case TextureFormat.RGB565:
					v = (To5(c.r) << 11) | (To6(c.g) << 5) | To5(c.b);
					data[o] = (byte)v; data[o + 1] = (byte)(v >> 8);
					break;
				default:
					data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
					break;
				}
			}
			return data;
		}

		/// Fills level 0 from bytes in the layout of GetRawTextureData (further mip levels in the data are ignored).
		public void LoadRawTextureData(byte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");
			int bpp = BytesPerPixel(m_Format);
			if (data.Length < m_Pixels.Length * bpp) {
				throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			}
			for (int i = 0, o = 0; i < m_Pixels.Length; i++, o += bpp) {
				int v;
				switch (m_Format) {
				case TextureFormat.Alpha8:
					m_Pixels[i] = new Color32(255, 255, 255, data[o]);
					break;
				case TextureFormat.RGB24:
					m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
					break;
				case TextureFormat.ARGB32:
					m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
					break;
				case TextureFormat.BGRA32:
					m_Pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
					break;
				case TextureFormat.RGBA4444:
					v = data[o] | (data[o + 1] << 8);
					m_Pixels[i] = new Color32(Expand4((v >> 12) & 15), Expand4((v >> 8) & 15), Expand4((v >> 4) & 15), Expand4(v & 15));
					break;
				case TextureFormat.ARGB4444:
					v = data[o] | (data[o + 1] << 8);
					m_Pixels[i] = new Color32(Expand4((v >> 8) & 15), Expand4((v >> 4) & 15), Expand4(v & 15), Expand4((v >> 12) & 15));
					break;
				case TextureFormat.RGB565:
					v = data[o] | (data[o + 1] << 8);
					m_Pixels[i] = new Color32(Expand5((v >> 11) & 31), Expand6((v >> 5) & 63), Expand5(v & 31), 255);
					break;
				default:
					m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
					break;
				}
			}
		}

		// -- upload, size --

		/// No GPU: the pixels are already what a sampler would see.
		public void Apply() { Apply(true, false); }

		public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }

		/// <summary>
		/// updateMipmaps is ignored, since only level 0 exists here, whereas Unity rebuilds the mip
		/// levels from level 0 when it is true.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
			if (makeNoLongerReadable) m_Readable = false;
		}

		/// Reads the screen (or RenderTexture.active) into the texture at (destX, destY). The stand-in
		/// renders nothing: the screen is blank, transparent black (opaque black in a format without alpha).
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			int sw = rt != null ? rt.width : Screen.width;
			int sh = rt != null ? rt.height : Screen.height;
			int x0 = Math.Max(0, (int)source.x), y0 = Math.Max(0, (int)source.y);
			int x1 = Math.Min(sw, (int)(source.x + source.width)), y1 = Math.Min(sh, (int)(source.y + source.height));
			Color32 blank = Quantize(new Color32(0, 0, 0, 0));
			for (int y = y0; y < y1; y++) {
				int ty = destY + y - y0;
				if (ty < 0 || ty >= m_Height) continue;
				for (int x = x0; x < x1; x++) {
					int tx = destX + x - x0;
					if (tx < 0 || tx >= m_Width) continue;
					m_Pixels[ty * m_Width + tx] = blank;
				}
			}
		}

		/// A copy with its own pixels (Instantiate).
		internal Texture2D CloneTexture()
		{
			var copy = new Texture2D(m_Width, m_Height, m_Format, m_MipChain);
			copy.m_Pixels = (Color32[])m_Pixels.Clone();
			copy.m_Readable = m_Readable;
			copy.name = name;
			copy.filterMode = filterMode;
			copy.wrapMode = wrapMode;
			copy.anisoLevel = anisoLevel;
			copy.mipMapBias = mipMapBias;
			return copy;
		}

		// -- PNG --

		/// For Resources.Load: the PNG file as an RGBA32 texture named after the file.
		internal static Texture2D LoadPngFile(string file)
		{
			int w, h;
			Color32[] pixels;
			using (var stream = File.OpenRead(file)) {
				pixels = ReadPng(stream, out w, out h);
			}
			var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
			tex.m_Pixels = pixels;
			tex.name = Path.GetFileNameWithoutExtension(file);
			return tex;
		}

		/// Any PNG (grey, RGB, palette, with or without alpha or tRNS, 1 to 16 bits) as Color32, bottom row first.
		static Color32[] ReadPng(Stream stream, out int w, out int h)
		{
			var reader = new PngReader(stream);
			try {
				reader.SetUnpackedMode(true);
				ImageInfo info = reader.ImgInfo;
				w = info.Cols;
				h = info.Rows;
				var pixels = new Color32[w * h];
				PngChunkPLTE plte = info.Indexed ? reader.GetMetadata().GetPLTE() : null;
				PngChunkTRNS trns = reader.GetMetadata().GetTRNS();
				int[] palAlpha = (info.Indexed && trns != null) ? trns.GetPalletteAlpha() : null;
				int max = (1 << info.BitDepth) - 1;
				int ch = info.Channels;
				var rgb = new int[3];
				for (int row = 0; row < h; row++) {
					ImageLine line = reader.ReadRowInt(row);
					int[] s = line.Scanline;
					int y = h - 1 - row;
					for (int x = 0; x < w; x++) {
						int r, g, b, a = 255;
						if (info.Indexed) {
							int idx = s[x];
							plte.GetEntryRgb(idx, rgb);
							r = rgb[0]; g = rgb[1]; b = rgb[2];
							if (palAlpha != null && idx < palAlpha.Length) a = palAlpha[idx];
						}
						else if (info.Greyscale) {
							int v = s[x * ch];
							r = g = b = v * 255 / max;
							if (info.Alpha) a = s[x * ch + 1] * 255 / max;
							else if (trns != null && v == trns.GetGray()) a = 0;
						}
						else {
							int sr = s[x * ch], sg = s[x * ch + 1], sb = s[x * ch + 2];
							r = sr * 255 / max; g = sg * 255 / max; b = sb * 255 / max;
							if (info.Alpha) a = s[x * ch + 3] * 255 / max;
							else if (trns != null) {
								int[] t = trns.GetRGB();
								if (sr == t[0] && sg == t[1] && sb == t[2]) a = 0;
							}
						}
						pixels[y * w + x] = new Color32((byte)r, (byte)g, (byte)b, (byte)a);
					}
				}
				return pixels;
			}
			finally {
				reader.End();
			}
		}
	}
}
