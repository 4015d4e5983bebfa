// Stand-in for the Unity engine (UnityEngine): RaycastHit
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;
		internal Vector2 m_UV;
		internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

		/// Texture coordinates at the hit: only a MeshCollider has them (zero here, as Unity answers for other shapes).
		public Vector2 textureCoord { get { return m_UV; } }
		public Vector2 textureCoord2 { get { return m_UV; } }
		public int triangleIndex { get { return -1; } }
	}
}
