// Stand-in for the Unity engine (UnityEngine): Mesh (keeps its arrays; nothing is uploaded)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// A mesh keeps its vertex channels, its sub-meshes' triangles and its bounds, with Unity's rules:
	/// a channel of another length than the vertices is refused (error logged), triangles must index
	/// existing vertices, assigning triangles recalculates the bounds, assigning vertices does not.
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Vector2[] m_UV3 = new Vector2[0];
		Vector2[] m_UV4 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		Bounds m_Bounds;
		bool m_Readable = true;
		bool m_Dynamic;

		/// The MeshFilter that made this mesh as its own copy (MeshFilter.mesh).
		internal MeshFilter m_InstanceOwner;

		public Mesh()
		{
			name = "";
		}

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public Vector3[] vertices {
			get { return (Vector3[])m_Vertices.Clone(); }
			set {
				Vector3[] v = value ?? new Vector3[0];
				int n = v.Length;
				if (n != m_Vertices.Length) {
					ResizeChannel(ref m_Normals, n);
					ResizeChannel(ref m_Tangents, n);
					ResizeChannel(ref m_UV, n);
					ResizeChannel(ref m_UV2, n);
					ResizeChannel(ref m_UV3, n);
					ResizeChannel(ref m_UV4, n);
					ResizeChannel(ref m_Colors, n);
				}
				m_Vertices = (Vector3[])v.Clone();
			}
		}

		static void ResizeChannel<T>(ref T[] channel, int n)
		{
			if (channel.Length > 0) Array.Resize(ref channel, n);
		}

		bool CheckChannel(int length, string channel)
		{
			if (length == 0 || length == m_Vertices.Length) return true;
			Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
			return false;
		}

		public Vector2[] uv {
			get { return (Vector2[])m_UV.Clone(); }
			set { var v = value ?? new Vector2[0]; if (CheckChannel(v.Length, "uv")) m_UV = (Vector2[])v.Clone(); }
		}

		public Color[] colors {
			get { return (Color[])m_Colors.Clone(); }
			set { var v = value ?? new Color[0]; if (CheckChannel(v.Length, "colors")) m_Colors = (Color[])v.Clone(); }
		}

		public Color32[] colors32 {
			get {
				var result = new Color32[m_Colors.Length];
				for (int i = 0; i < result.Length; i++) result[i] = m_Colors[i];
				return result;
			}
			set {
				var v = value ?? new Color32[0];
				if (!CheckChannel(v.Length, "colors32")) return;
				m_Colors = new Color[v.Length];
				for (int i = 0; i < v.Length; i++) m_Colors[i] = v[i];
			}
		}

		// -- triangles and sub-meshes --

		/// All sub-meshes' triangles; assigning makes one sub-mesh and recalculates the bounds.
		public int[] triangles {
			get {
				var all = new List<int>();
				foreach (var t in m_SubMeshes) all.AddRange(t);
				return all.ToArray();
			}
			set {
				var t = value ?? new int[0];
				if (!CheckTriangles(t)) return;
				m_SubMeshes = new List<int[]> { (int[])t.Clone() };
				RecalculateBounds();
			}
		}

		bool CheckTriangles(int[] t)
		{
			if (t.Length % 3 != 0) {
				Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
				return false;
			}
			foreach (int i in t) {
				if (i < 0 || i >= m_Vertices.Length) {
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + m_Vertices.Length);
					return false;
				}
			}
			return true;
		}

		// -- whole mesh --

		public void Clear() { Clear(true); }

		/// <summary>
		/// keepVertexLayout is ignored here and every channel is emptied either way, whereas in
		/// Unity passing false also resets the vertex layout.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_UV3 = new Vector2[0];
			m_UV4 = new Vector2[0];
			m_Colors = new Color[0];
			for (int i = 0; i < m_SubMeshes.Count; i++) m_SubMeshes[i] = new int[0];
			m_Bounds = new Bounds();
		}

		/// The box around all vertices (empty at the origin when there are none).
		public void RecalculateBounds()
		{
			bool any = false;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			foreach (var v in m_Vertices) {
				if (!any) { min = max = v; any = true; }
				else { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			}
			var b = new Bounds();
			b.SetMinMax(min, max);
			m_Bounds = b;
		}

		public void MarkDynamic() { m_Dynamic = true; }

		/// A copy (Instantiate, MeshFilter.mesh): arrays are shared until replaced, as every setter replaces them.
		internal Mesh CloneMesh()
		{
			var copy = new Mesh();
			copy.name = name;
			copy.m_Vertices = m_Vertices;
			copy.m_Normals = m_Normals;
			copy.m_Tangents = m_Tangents;
			copy.m_UV = m_UV;
			copy.m_UV2 = m_UV2;
			copy.m_UV3 = m_UV3;
			copy.m_UV4 = m_UV4;
			copy.m_Colors = m_Colors;
			copy.m_SubMeshes = new List<int[]>(m_SubMeshes);
			copy.m_Bounds = m_Bounds;
			copy.m_Readable = m_Readable;
			copy.m_Dynamic = m_Dynamic;
			return copy;
		}
	}
}
