// Stand-in for the Unity engine (UnityEngine): MeshFilter
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		/// The filter's own mesh: a shared mesh is copied once (named "<name> Instance"), none makes a new empty mesh.
		public Mesh mesh {
			get {
				if (m_Mesh == null) {
					m_Mesh = new Mesh();
					m_Mesh.m_InstanceOwner = this;
				}
				else if (m_Mesh.m_InstanceOwner != this) {
					Mesh copy = m_Mesh.CloneMesh();
					copy.name = m_Mesh.name + " Instance";
					copy.m_InstanceOwner = this;
					m_Mesh = copy;
				}
				return m_Mesh;
			}
			set {
				m_Mesh = value;
				if (value != null && value.m_InstanceOwner == null) value.m_InstanceOwner = this;
			}
		}
	}
}
