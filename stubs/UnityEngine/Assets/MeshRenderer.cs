// Stand-in for the Unity engine (UnityEngine): MeshRenderer
namespace UnityEngine
{
	/// Draws the mesh of the MeshFilter beside it: its bounds are that mesh's, through the transform.
	public class MeshRenderer : Renderer
	{
		internal override bool GetLocalBounds(out Bounds local, out bool worldSpace)
		{
			worldSpace = false;
			MeshFilter filter = GetComponent<MeshFilter>();
			Mesh mesh = filter != null ? filter.sharedMesh : null;
			local = mesh != null ? mesh.bounds : new Bounds();
			return mesh != null;
		}
	}
}
