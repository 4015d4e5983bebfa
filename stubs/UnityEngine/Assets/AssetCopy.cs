// Stand-in for the Unity engine (UnityEngine): copies of assets for Object.Instantiate (not a Unity API)
namespace UnityEngine
{
	internal static class AssetCopy
	{
		/// A copy of an asset with its own data (Material, Mesh, Texture2D, AnimationClip), else null.
		/// Object.Instantiate names it "<name>(Clone)" as for any object.
		internal static Object Clone(Object original)
		{
			if (original is Material mat) return new Material(mat);
			if (original is Mesh mesh) return mesh.CloneMesh();
			if (original is Texture2D tex) return tex.CloneTexture();
			if (original is AnimationClip clip) return clip.CloneClip();
			return null;
		}
	}
}
