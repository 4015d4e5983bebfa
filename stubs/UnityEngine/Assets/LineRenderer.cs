// Stand-in for the Unity engine (UnityEngine): LineRenderer (state only)
namespace UnityEngine
{
	public sealed class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];
		[SerializeField] bool m_UseWorldSpace = true;
		[SerializeField] float m_StartWidth = 1f;
		[SerializeField] float m_EndWidth = 1f;
		[SerializeField] Color m_StartColor = Color.white;
		[SerializeField] Color m_EndColor = Color.white;

		public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
		public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
		public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }

		public int positionCount {
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value < 0 ? 0 : value); }
		}

		public int numPositions { get { return positionCount; } set { positionCount = value; } }

		public void SetVertexCount(int count) { positionCount = count; }

		public void SetWidth(float start, float end) { m_StartWidth = start; m_EndWidth = end; }

		public void SetColors(Color start, Color end) { m_StartColor = start; m_EndColor = end; }

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length) {
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		public Vector3 GetPosition(int index) { return m_Positions[index]; }

		public void SetPositions(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
		}

		internal override bool GetLocalBounds(out Bounds local, out bool worldSpace)
		{
			worldSpace = m_UseWorldSpace;
			local = new Bounds();
			if (m_Positions.Length == 0) return false;
			local = new Bounds(m_Positions[0], Vector3.zero);
			foreach (var p in m_Positions) local.Encapsulate(p);
			return true;
		}
	}
}
