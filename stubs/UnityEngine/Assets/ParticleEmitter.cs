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
		public float minEnergy = 3f;
		public float maxEnergy = 3f;
		public float minEmission = 50f;
		public float maxEmission = 50f;
		public float emitterVelocityScale = 0.05f;
		public Vector3 worldVelocity;
		public Vector3 localVelocity;
		public Vector3 rndVelocity;
		public bool useWorldSpace;
		public bool rndRotation;
		public float angularVelocity;
		public float rndAngularVelocity;

		readonly List<float> m_DeathTimes = new List<float>();

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public int particleCount {
			get {
				float now = Time.time;
				m_DeathTimes.RemoveAll(t => t <= now);
				return m_DeathTimes.Count;
			}
		}

		/// Emits the count of one second at the average emission rate.
		public void Emit() { Emit(Mathf.RoundToInt((minEmission + maxEmission) * 0.5f)); }

		public void Emit(int count)
		{
			float death = Time.time + (minEnergy + maxEnergy) * 0.5f;
			for (int i = 0; i < count; i++) m_DeathTimes.Add(death);
		}

		public void ClearParticles() { m_DeathTimes.Clear(); }

		public void Simulate(float deltaTime) { }
	}
}
