// Stand-in for the Unity engine (UnityEngine): Animation (legacy), AnimationState, PlayMode, AnimationCullingType
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public enum AnimationCullingType { AlwaysAnimate = 0 }

	/// One clip in an Animation: its time advances with the game clock (Time.time) times speed while it is
	/// enabled and its Animation is enabled on an active object. Once (and Default) stop at the end and rewind
	/// to 0; Loop, PingPong and ClampForever keep playing (time keeps growing, as Unity's legacy states do).
	public sealed class AnimationState
	{
		readonly Animation m_Owner;
		AnimationClip m_Clip;
		string m_Name;
		bool m_Enabled;
		float m_Time;
		float m_Speed = 1f;
		float m_Weight;
		WrapMode m_WrapMode;
		float m_LastSync;

		public int layer;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_Owner = owner;
			m_Clip = clip;
			m_Name = name;
			m_WrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
			if (m_WrapMode == WrapMode.Default && owner != null) m_WrapMode = owner.wrapMode;
			m_LastSync = Time.time;
		}

		/// The wrap mode that applies: the state's, else the clip's, else Once.
		WrapMode Effective {
			get {
				if (m_WrapMode != WrapMode.Default) return m_WrapMode;
				if (m_Clip != null && m_Clip.wrapMode != WrapMode.Default) return m_Clip.wrapMode;
				return WrapMode.Once;
			}
		}

		/// Brings time up to now.
		internal void Sync() { Sync(false); }

		/// Brings time up to now; the owner must be live unless forced (it is being disabled).
		internal void Sync(bool force)
		{
			float now = Time.time;
			float dt = now - m_LastSync;
			m_LastSync = now;
			if (!m_Enabled || dt <= 0 || m_Owner == null) return;
			if (!force && (m_Owner.m_Held || !m_Owner.IsLive)) return;
			m_Time += dt * m_Speed;
			float len = length;
			if (Effective == WrapMode.Once && (m_Time >= len || m_Time < 0)) {
				m_Enabled = false;
				m_Weight = 0;
				m_Time = 0;
			}
		}

		/// The owner's enabled state changes: time stays where it is.
		internal void Hold()
		{
			m_LastSync = Time.time;
		}

		internal Animation Owner { get { return m_Owner; } }

		public string name { get { return m_Name; } set { m_Name = value; } }
		public AnimationClip clip { get { return m_Clip; } }
		public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }

		public bool enabled {
			get { Sync(); return m_Enabled; }
			set { Sync(); m_Enabled = value; }
		}

		public float time { get { Sync(); return m_Time; } set { Sync(); m_Time = value; } }

		public float speed { get { return m_Speed; } set { Sync(); m_Speed = value; } }

		public WrapMode wrapMode { get { return m_WrapMode; } set { Sync(); m_WrapMode = value; } }

		internal void Start()
		{
			Sync();
			m_Enabled = true;
			m_Weight = 1f;
		}

		internal void Stop()
		{
			Sync();
			m_Enabled = false;
			m_Weight = 0;
			m_Time = 0;
		}
	}

	/// The legacy animation component: named states over clips. No curves are applied to the objects.
	public sealed class Animation : Behaviour, IEnumerable
	{
		[SerializeField] AnimationClip m_Animation;
		[SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
		[SerializeField] string[] m_AnimationNames = new string[0];
		[SerializeField] WrapMode m_WrapMode = WrapMode.Default;
		[SerializeField] bool m_PlayAutomatically = true;
		[SerializeField] bool m_AnimatePhysics;
		[SerializeField] AnimationCullingType m_CullingType = AnimationCullingType.AlwaysAnimate;

		List<AnimationState> m_States;
		internal bool m_Held;

		/// Enabled on an active object: states advance.
		internal bool IsLive { get { return isActiveAndEnabled; } }

		/// The states, built from the serialised clips (once per component, clones get their own).
		List<AnimationState> States {
			get {
				if (m_States == null || (m_States.Count > 0 && m_States[0].Owner != this)) {
					m_States = new List<AnimationState>();
					if (m_Animations == null) m_Animations = new AnimationClip[0];
					for (int i = 0; i < m_Animations.Length; i++) {
						AnimationClip c = m_Animations[i];
						if (c == null) continue;
						string n = m_AnimationNames != null && i < m_AnimationNames.Length && !string.IsNullOrEmpty(m_AnimationNames[i]) ? m_AnimationNames[i] : c.name;
						if (Find(n) == null) m_States.Add(new AnimationState(this, c, n));
					}
					if (m_Animation != null && Find(m_Animation.name) == null) m_States.Add(new AnimationState(this, m_Animation, m_Animation.name));
				}
				return m_States;
			}
		}

		AnimationState Find(string stateName)
		{
			foreach (var s in States) {
				if (s.name == stateName) return s;
			}
			return null;
		}

		/// The default clip.
		public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }

		public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }

		/// The wrap mode of clips whose own mode is Default; setting it sets every state's, as Unity does.
		public WrapMode wrapMode {
			get { return m_WrapMode; }
			set {
				m_WrapMode = value;
				foreach (var s in States) s.wrapMode = value;
			}
		}

		public bool animatePhysics { get { return m_AnimatePhysics; } set { m_AnimatePhysics = value; } }

		public AnimationCullingType cullingType { get { return m_CullingType; } set { m_CullingType = value; } }

		public AnimationState this[string name] {
			get { return Find(name); }
		}

		public bool IsPlaying(string name)
		{
			var s = this[name];
			return s != null && s.enabled;
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		public bool Play(PlayMode mode)
		{
			if (m_Animation == null) return false;
			return Play(m_Animation.name, mode);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		/// Starts the state (without rewinding it if it plays already) and stops the others of its layer, or all.
		public bool Play(string animation, PlayMode mode)
		{
			var state = this[animation];
			if (state == null) {
				Debug.Log("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (var s in States) {
				if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) s.Stop();
			}
			state.Start();
			return true;
		}

		public void Stop(string name)
		{
			var s = this[name];
			if (s != null) s.Stop();
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) return;
			var states = States;
			var old = Find(newName);
			if (old != null) states.Remove(old);
			states.Add(new AnimationState(this, clip, newName));
			var clips = new List<AnimationClip>(m_Animations);
			var names = new List<string>(m_AnimationNames ?? new string[0]);
			while (names.Count < clips.Count) names.Add(clips[names.Count] != null ? clips[names.Count].name : "");
			int i = names.IndexOf(newName);
			if (i >= 0) { clips[i] = clip; }
			else { clips.Add(clip); names.Add(newName); }
			m_Animations = clips.ToArray();
			m_AnimationNames = names.ToArray();
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States).GetEnumerator();
		}

		void OnEnable()
		{
			m_Held = false;
			foreach (var s in States) s.Hold();
			if (m_PlayAutomatically && m_Animation != null) Play();
		}

		void OnDisable()
		{
			foreach (var s in States) s.Sync(true);
			m_Held = true;
		}
	}
}
