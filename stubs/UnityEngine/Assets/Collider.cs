// Stand-in for the Unity engine (UnityEngine): Collider
namespace UnityEngine
{
	/// A shape that rays hit: enabled toggle (no messages), world bounds, Raycast with real maths.
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		/// Enabled and on an active object: what physics queries see.
		internal bool IsLive { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

		/// Casts the ray against this collider only, ignoring the others. A ray that starts inside does not hit.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!IsLive) return false;
			return RaycastShape(ray, maxDistance, ref hitInfo);
		}

		/// The hit of the ray with the shape within maxDistance (world units), filling hit.
		internal virtual bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit)
		{
			return false;
		}
	}
}
