// Stand-in for the Unity engine (UnityEngine): Animator, AnimatorStateInfo, AnimatorClipInfo, RuntimeAnimatorController, Avatar and their enums
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2, BasedOnRenderers = 1 }

	public class Avatar : Object
	{
		public bool isValid { get { return true; } }
		public bool isHuman { get { return false; } }
	}

	/// The controller of an Animator: here, its states are its clips, by clip name; the first is the default state.
	public class RuntimeAnimatorController : Object
	{
		[SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

		public RuntimeAnimatorController() { }

		public RuntimeAnimatorController(params AnimationClip[] clips)
		{
			m_AnimationClips = clips ?? new AnimationClip[0];
		}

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

		public bool IsTag(string tag) { return false; }
		public int fullPathHash { get { return m_FullPath; } }
		public int shortNameHash { get { return m_Name; } }
		public int nameHash { get { return m_FullPath; } }
		public int tagHash { get { return 0; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public float speed { get { return m_Speed; } }
		public float speedMultiplier { get { return 1f; } }
		public bool loop { get { return m_Loop; } }
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip m_Clip;
		internal float m_Weight;

		public AnimationClip clip { get { return m_Clip; } }
		public float weight { get { return m_Weight; } }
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
		readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

		public RuntimeAnimatorController runtimeAnimatorController {
			get { return m_Controller; }
			set { m_Controller = value; m_StateChosen = false; m_State = null; m_StateTime = 0; }
		}

		public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
		public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }
		public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { Sync(); m_UpdateMode = value; m_LastSync = Now; } }
		public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }
		public bool isInitialized { get { return m_Controller != null; } }
		public bool hasRootMotion { get { return false; } }
		public bool isHuman { get { return false; } }
		public int layerCount { get { return 1; } }
		public float playbackTime { get { return m_StateTime; } }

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

		public void Rebind()
		{
			m_StateChosen = false;
			m_LastSync = Now;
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

		public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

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

		public void CrossFade(string stateName, float transitionDuration) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { Play(stateNameHash, layer, normalizedTime); }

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

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			AnimationClip clip = State;
			if (clip == null) return new AnimatorClipInfo[0];
			return new[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f } };
		}

		public float GetLayerWeight(int layerIndex) { return layerIndex == 0 ? 1f : 0f; }
		public void SetLayerWeight(int layerIndex, float weight) { }
		public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : ""; }
		public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }

		// -- parameters --

		public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

		public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Ints[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

		public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_Bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

		/// A trigger is a bool that stays set until a transition would consume it (none here) or ResetTrigger.
		public void SetTrigger(string name) { SetBool(name, true); }
		public void SetTrigger(int id) { SetBool(id, true); }
		public void ResetTrigger(string name) { SetBool(name, false); }
		public void ResetTrigger(int id) { SetBool(id, false); }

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
