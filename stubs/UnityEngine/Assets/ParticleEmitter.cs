// Stand-in for the Unity engine (UnityEngine): ParticleEmitter (legacy particles: state only, nothing simulated)
using System.Collections.Generic;

namespace UnityEngine
{
	/// The legacy emitter's settings, kept; `emit` (continuous emission) is a flag only, it makes no particles here.
	public class ParticleEmitter : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool emit = true;
		public float minSize = 0.1f;
		public float maxSize = 0.1f;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}
}
