// Stand-in for the Unity engine (UnityEngine): Texture, FilterMode, TextureWrapMode
namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	/// Base of the textures: size and sampler state, no GPU side.
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		protected Texture() { }

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }

		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
		public float mipMapBias;
	}
}
