// Stand-in for the Unity engine (UnityEngine): BoxCollider
using System;

namespace UnityEngine
{
	/// A box (center, size) in the object's local space, through its transform.
	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center = Vector3.zero;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		public Vector3 extents { get { return m_Size * 0.5f; } set { m_Size = value * 2f; } }

		/// Slab test in local space; distance and point in world space, normal of the face hit.
		internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit)
		{
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Matrix4x4 toWorld = transform.localToWorldMatrix;
			Vector3 o = toLocal.MultiplyPoint3x4(ray.origin);
			Vector3 d = toLocal.MultiplyVector(ray.direction);
			Vector3 half = new Vector3(Math.Abs(m_Size.x), Math.Abs(m_Size.y), Math.Abs(m_Size.z)) * 0.5f;
			Vector3 min = m_Center - half, max = m_Center + half;

			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(d[i]) < 1e-12f) {
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i];
				float t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tNear) { tNear = t1; axis = i; }
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar) return false;
			}
			if (axis < 0 || tNear < 0 || float.IsNaN(tNear)) return false;

			Vector3 localPoint = o + d * tNear;
			Vector3 worldPoint = toWorld.MultiplyPoint3x4(localPoint);
			float distance = Vector3.Distance(ray.origin, worldPoint);
			if (distance > maxDistance) return false;

			Vector3 localNormal = Vector3.zero;
			localNormal[axis] = d[axis] > 0 ? -1 : 1;
			// normals go through the inverse transpose
			Vector3 n = new Vector3(
				toLocal.m00 * localNormal.x + toLocal.m10 * localNormal.y + toLocal.m20 * localNormal.z,
				toLocal.m01 * localNormal.x + toLocal.m11 * localNormal.y + toLocal.m21 * localNormal.z,
				toLocal.m02 * localNormal.x + toLocal.m12 * localNormal.y + toLocal.m22 * localNormal.z);

			hit.m_Point = worldPoint;
			hit.m_Normal = n.normalized;
			hit.m_Distance = distance;
			hit.m_Collider = this;
			return true;
		}
	}
}
