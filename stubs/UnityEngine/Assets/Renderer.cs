// Stand-in for the Unity engine (UnityEngine): Renderer, UnityEngine.Rendering.ShadowCastingMode (state only, nothing is drawn)
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
	/// What draws an object: enabled state, materials, sorting and shadow flags, world bounds.
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] int m_SortingOrder;
		[SerializeField] string m_SortingLayerName = "Default";
		[SerializeField] int m_SortingLayerID;
		[SerializeField] bool m_ReceiveShadows = true;
		[SerializeField] Rendering.ShadowCastingMode m_CastShadows = Rendering.ShadowCastingMode.On;
		[SerializeField] int m_LightmapIndex = -1;
		[SerializeField] bool m_UseLightProbes = true;

		/// A component toggle: no messages are sent.
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		/// Enabled on an active object (the stand-in does not cull).
		public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

		public Material sharedMaterial {
			get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
			set {
				if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials {
			get { return m_Materials == null ? new Material[0] : (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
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

		public Material[] materials {
			get {
				if (m_Materials == null) return new Material[0];
				for (int i = 0; i < m_Materials.Length; i++) {
					if (m_Materials[i] != null && m_Materials[i].m_InstanceOwner != this) m_Materials[i] = MakeInstance(m_Materials[i]);
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material MakeInstance(Material source)
		{
			var copy = new Material(source);
			copy.name = source.name + " (Instance)";
			copy.m_InstanceOwner = this;
			return copy;
		}

		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
		public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
		public Rendering.ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }
		public bool castShadows { get { return m_CastShadows != Rendering.ShadowCastingMode.Off; } set { m_CastShadows = value ? Rendering.ShadowCastingMode.On : Rendering.ShadowCastingMode.Off; } }
		public int lightmapIndex { get { return m_LightmapIndex; } set { m_LightmapIndex = value; } }
		public bool useLightProbes { get { return m_UseLightProbes; } set { m_UseLightProbes = value; } }

		public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }
		public Matrix4x4 worldToLocalMatrix { get { return transform.worldToLocalMatrix; } }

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
