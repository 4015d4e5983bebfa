// Stand-in for the Unity engine (UnityEngine): Renderer (state only, nothing is drawn)
using System.Collections.Generic;

namespace UnityEngine
{
	/// What draws an object: enabled state, materials, world bounds.
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];

		/// A component toggle: no messages are sent.
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public Material sharedMaterial {
			get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
			set {
				if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		/// The materials, one a submesh (copies of the array, as Unity gives and takes them).
		public Material[] sharedMaterials {
			get { return m_Materials == null ? new Material[0] : (Material[])m_Materials.Clone(); }
			set { m_Materials = (Material[])value.Clone(); }
		}

		/// The renderer's own copy of its first material, made once (named "<name> (Instance)"), as Unity does.
		public Material material {
			get {
				Material shared = sharedMaterial;
				if (shared == null) return null;
				if (shared.m_InstanceOwner != this) {
					shared = MakeInstance(shared);
					m_Materials[0] = shared;
				}
				return shared;
			}
			set { sharedMaterial = value; }
		}

		Material MakeInstance(Material source)
		{
			var copy = new Material(source);
			copy.name = source.name + " (Instance)";
			copy.m_InstanceOwner = this;
			return copy;
		}

		/// The local box of what is drawn, if there is one.
		internal virtual bool GetLocalBounds(out Bounds local, out bool worldSpace)
		{
			local = new Bounds();
			worldSpace = false;
			return false;
		}

		/// The world axis-aligned box of what is drawn (a point at the position when nothing is).
		public Bounds bounds {
			get {
				Bounds local;
				bool worldSpace;
				if (!GetLocalBounds(out local, out worldSpace)) return new Bounds(transform.position, Vector3.zero);
				if (worldSpace) return local;
				return TransformBounds(transform.localToWorldMatrix, local);
			}
		}

		internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
		{
			Vector3 c = m.MultiplyPoint3x4(local.center);
			Vector3 e = local.extents;
			// extents of the transformed box: |M| * e, column by column
			var we = new Vector3(
				Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
				Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
				Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
			return new Bounds(c, we * 2f);
		}
	}
}
