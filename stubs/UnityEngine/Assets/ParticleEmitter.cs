// Stand-in for the Unity engine (UnityEngine): ParticleEmitter (legacy particles: state only, nothing simulated but lifetimes)
using System.Collections.Generic;

namespace UnityEngine
{
	/// The legacy emitter's settings, kept. Emit() makes particles that live (minEnergy + maxEnergy) / 2 seconds
	/// of game time; `emit` (continuous emission) is a flag only, it makes no particles here.
	public class ParticleEmitter : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool emit = true;
		public float minSize = 0.1f;
		public float maxSize = 0.1f;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}
}
