// Stand-in for the Unity engine (UnityEngine): RenderTexture, RenderTextureFormat, RenderTextureReadWrite
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		Default = 7,
	}

	public enum RenderTextureReadWrite { Default = 0 }

	/// A render target: size and state only, nothing is drawn into it (ReadPixels from it reads blank).
	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public int depth;
		public RenderTextureFormat format;
		public RenderTextureReadWrite readWrite;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
			this.readWrite = readWrite;
		}
	}
}
