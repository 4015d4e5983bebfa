// Stand-in for the Unity engine (UnityEngine): Animator, AnimatorStateInfo, RuntimeAnimatorController, Avatar and their enums
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal = 0, UnscaledTime = 2 }

	public enum AnimatorCullingMode { AlwaysAnimate = 0 }

	public class Avatar : Object
	{
	}

	/// The controller of an Animator: here, its states are its clips, by clip name; the first is the default state.
	public class RuntimeAnimatorController : Object
	{
		[SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

		public RuntimeAnimatorController() { }

		public AnimationClip[] animationClips { get { return (AnimationClip[])(m_AnimationClips ?? new AnimationClip[0]).Clone(); } }
	}

	public struct AnimatorStateInfo
	{
		internal int m_Name;
		internal int m_FullPath;
		internal float m_NormalizedTime;
		internal float m_Length;
		internal float m_Speed;
		internal bool m_Loop;

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_Name || hash == m_FullPath;
		}

		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public float speed { get { return m_Speed; } }
		public bool loop { get { return m_Loop; } }
	}

	/// Mecanim stand-in, one layer: the current state is a clip of the controller (the first at the start);
	/// its time advances with Time.time (unscaled in UnscaledTime mode) times speed while the Animator is
	/// enabled on an active object; normalizedTime keeps growing past 1 as Unity's does. Parameters are kept;
	/// there is no state graph, so they trigger no transitions.
	public class Animator : Behaviour
	{
		[SerializeField] RuntimeAnimatorController m_Controller;
		[SerializeField] Avatar m_Avatar;
		[SerializeField] bool m_ApplyRootMotion;
		[SerializeField] AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;
		[SerializeField] AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;

		public float speed = 1f;
		public bool fireEvents = true;
		public bool logWarnings = true;
		public bool keepAnimatorControllerStateOnDisable;
		public Vector3 bodyPosition;
		public Quaternion bodyRotation = Quaternion.identity;
		public Vector3 rootPosition;
		public Quaternion rootRotation = Quaternion.identity;

		AnimationClip m_State;
		bool m_StateChosen;
		float m_StateTime;
		float m_LastSync = float.NaN;
		internal bool m_Held;

		public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
		public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }
		public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { Sync(); m_UpdateMode = value; m_LastSync = Now; } }
		public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }

		float Now { get { return m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time; } }

		bool IsLive { get { return isActiveAndEnabled; } }

		AnimationClip State {
			get {
				if (!m_StateChosen) {
					m_StateChosen = true;
					AnimationClip[] clips = m_Controller != null ? m_Controller.animationClips : new AnimationClip[0];
					m_State = clips.Length > 0 ? clips[0] : null;
					m_StateTime = 0;
				}
				return m_State;
			}
		}

		void Sync() { Sync(false); }

		void Sync(bool force)
		{
			float now = Now;
			float dt = float.IsNaN(m_LastSync) ? 0 : now - m_LastSync;
			m_LastSync = now;
			if (dt <= 0 || State == null) return;
			if (!force && (m_Held || !IsLive)) return;
			m_StateTime += dt * speed;
		}

		/// Advances the current state by deltaTime seconds times speed (as Unity's manual update).
		public void Update(float deltaTime)
		{
			Sync();
			if (State != null) m_StateTime += deltaTime * speed;
		}

		AnimationClip FindClip(int hash)
		{
			if (m_Controller == null) return null;
			foreach (var c in m_Controller.animationClips) {
				if (c != null && (StringToHash(c.name) == hash || StringToHash("Base Layer." + c.name) == hash)) return c;
			}
			return null;
		}

		public bool HasState(int layerIndex, int stateID) { return layerIndex == 0 && FindClip(stateID) != null; }

		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }

		/// Goes to the state at normalizedTime (from its start when it is another state and no time is given).
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			Sync();
			AnimationClip clip = FindClip(stateNameHash);
			if (clip == null) {
				if (logWarnings) Debug.LogWarning("Animator.Play: state could not be found");
				return;
			}
			AnimationClip current = State;
			m_State = clip;
			if (!float.IsNegativeInfinity(normalizedTime)) m_StateTime = normalizedTime * clip.length;
			else if (current != clip) m_StateTime = 0;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Sync();
			var info = new AnimatorStateInfo();
			AnimationClip clip = State;
			if (clip == null) return info;
			info.m_Name = StringToHash(clip.name);
			info.m_FullPath = StringToHash("Base Layer." + clip.name);
			info.m_Length = clip.length;
			info.m_NormalizedTime = clip.length > 0 ? m_StateTime / clip.length : 0f;
			info.m_Speed = speed;
			info.m_Loop = clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong;
			return info;
		}

		// -- parameters --

		/// CRC-32 of the name, as Unity hashes state and parameter names.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? "")) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		void OnEnable()
		{
			m_Held = false;
			m_LastSync = Now;
			if (!keepAnimatorControllerStateOnDisable) {
				m_StateChosen = false;
			}
		}

		void OnDisable()
		{
			Sync(true);
			m_Held = true;
		}
	}
}
