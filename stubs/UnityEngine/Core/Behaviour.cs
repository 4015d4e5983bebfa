// Stand-in for the Unity engine (UnityEngine): Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
	public partial class Behaviour : Component
	{
		bool m_Enabled = true;
		// OnEnable has been sent and OnDisable not yet
		internal bool m_EnableSent;

		/// <summary>Enabling or disabling sends OnEnable/OnDisable when the object is active.</summary>
		public bool enabled {
			get { return m_Enabled; }
			set {
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				Runtime.EnabledChanged(this);
			}
		}

		internal void SetEnabledSilently(bool value) { m_Enabled = value; }

		public bool isActiveAndEnabled {
			get { return m_Enabled && (object)gameObject != null && gameObject.activeInHierarchy; }
		}
	}
}
