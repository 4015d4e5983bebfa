// Stand-in for the Unity engine (UnityEngine): RenderTexture, RenderTextureFormat, RenderTextureReadWrite
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6,
		Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13,
		RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20,
	}

	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	/// A render target: size and state only, nothing is drawn into it (ReadPixels from it reads blank).
	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_Temporary = new List<RenderTexture>();

		public static RenderTexture active;

		bool m_Created;
		bool m_TemporaryInUse;

		public int depth;
		public RenderTextureFormat format;
		public RenderTextureReadWrite readWrite;
		public int antiAliasing = 1;
		public bool useMipMap;
		public bool autoGenerateMips = true;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
			this.readWrite = readWrite;
		}

		public RenderTexture(RenderTexture textureToCopy)
			: this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format, textureToCopy.readWrite) { }

		public bool Create() { m_Created = true; return true; }

		public bool IsCreated() { return m_Created; }

		public void Release() { m_Created = false; }

		public void DiscardContents() { }

		public void MarkRestoreExpected() { }

		public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1); }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1); }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1); }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return GetTemporary(width, height, depthBuffer, format, readWrite, 1); }

		/// A pooled render texture of that description: a released one if there is, else a new one.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
		{
			foreach (var rt in s_Temporary) {
				if (!rt.m_TemporaryInUse && rt.width == width && rt.height == height && rt.depth == depthBuffer
					&& rt.format == format && rt.readWrite == readWrite && rt.antiAliasing == antiAliasing) {
					rt.m_TemporaryInUse = true;
					return rt;
				}
			}
			var created = new RenderTexture(width, height, depthBuffer, format, readWrite);
			created.antiAliasing = antiAliasing;
			created.m_TemporaryInUse = true;
			created.Create();
			s_Temporary.Add(created);
			return created;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if ((object)temp != null) temp.m_TemporaryInUse = false;
		}
	}
}
