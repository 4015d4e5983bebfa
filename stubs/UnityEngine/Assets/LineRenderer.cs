// Stand-in for the Unity engine (UnityEngine): LineRenderer (state only)
namespace UnityEngine
{
	/// <summary>
	/// Nothing is drawn here: positions, widths and colours are only stored, whereas Unity renders
	/// the line from them.
	/// </summary>
	public sealed class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];
		[SerializeField] bool m_UseWorldSpace = true;
		[SerializeField] float m_StartWidth = 1f;
		[SerializeField] float m_EndWidth = 1f;
		[SerializeField] Color m_StartColor = Color.white;
		[SerializeField] Color m_EndColor = Color.white;

		public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }

		public int positionCount {
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value < 0 ? 0 : value); }
		}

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
