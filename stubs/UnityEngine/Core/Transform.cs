// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local and world placement).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;
		Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		internal Transform() { }

		public bool hasChanged { get; set; }

		// --- local placement ---

		public Vector3 localPosition {
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation {
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; hasChanged = true; }
		}

		public Vector3 localScale {
			get { return m_LocalScale; }
			set { m_LocalScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles {
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// --- world placement ---

		public Vector3 position {
			get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation {
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		/// <summary>The world scale, as the product of the scales up the hierarchy (rotations ignored, as in Unity).</summary>
		public Vector3 lossyScale {
			get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		Matrix4x4 LocalMatrix() { return Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale); }

		public Matrix4x4 localToWorldMatrix {
			get { return m_Parent == null ? LocalMatrix() : m_Parent.localToWorldMatrix * LocalMatrix(); }
		}

		public Matrix4x4 worldToLocalMatrix {
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		// --- conversions ---

		public Vector3 TransformPoint(Vector3 position) { return localToWorldMatrix.MultiplyPoint3x4(position); }
		public Vector3 InverseTransformPoint(Vector3 position) { return worldToLocalMatrix.MultiplyPoint3x4(position); }
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		// --- hierarchy ---

		public Transform parent {
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		/// <summary>Moves the transform under parent (null: to the root); worldPositionStays keeps its world placement.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == this || (parent != null && parent.IsChildOf(this))) {
				Debug.LogError("Cannot set the parent of a Transform to itself or to one of its children.");
				return;
			}
			if (parent == m_Parent)
				return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (m_Parent != null)
				m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if (parent != null)
				parent.m_Children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
			Runtime.RefreshActive(gameObject);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		// sets the parent without moving anything or sending messages (while objects are being built)
		internal void AttachSilently(Transform parent)
		{
			if (m_Parent != null)
				m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if (parent != null)
				parent.m_Children.Add(this);
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.m_Parent != null)
					t = t.m_Parent;
				return t;
			}
		}

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count)
				throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		/// <summary>The child with the name, or the descendant at the path "a/b/c" (inactive ones too).</summary>
		public Transform Find(string name)
		{
			// A null name gives null in this stub, unlike Unity, which throws an
			// ArgumentNullException.
			if (name == null)
				return null;
			Transform t = this;
			foreach (string part in name.Split('/')) {
				if (part.Length == 0)
					continue;
				Transform found = null;
				if (part == "..")
					found = t.m_Parent;
				else
					foreach (Transform c in t.m_Children)
						if (c.name == part) {
							found = c;
							break;
						}
				if (found == null)
					return null;
				t = found;
			}
			return t;
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_Parent)
				if (t == parent)
					return true;
			return false;
		}

		/// <summary>Walks the children by index, as Unity's enumerator does.</summary>
		public IEnumerator GetEnumerator() { return new Enumerator(this); }

		class Enumerator : IEnumerator
		{
			readonly Transform outer;
			int currentIndex = -1;

			internal Enumerator(Transform outer) { this.outer = outer; }

			public object Current { get { return outer.GetChild(currentIndex); } }

			public bool MoveNext() { return ++currentIndex < outer.childCount; }

			public void Reset() { currentIndex = -1; }
		}
	}
}
