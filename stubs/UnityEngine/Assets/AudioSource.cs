// Stand-in for the Unity engine (UnityEngine): AudioSource (state and play time; no sound)
using System.Collections.Generic;

namespace UnityEngine
{
	/// Plays nothing, but keeps Unity's state: while playing, `time` advances with the unscaled game clock
	/// times `pitch` (held while paused, or while AudioListener.pause unless ignoreListenerPause), wraps when
	/// looping, and a clip that is not looping stops at its end (time back to 0). A source found disabled
	/// or on an inactive object is stopped; a disabled source does not play.
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_audioClip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_PlayOnAwake = true;

		public float spatialBlend;
		public bool ignoreListenerPause;

		bool m_Playing;
		bool m_Paused;
		float m_Time;
		float m_LastSync;
		float m_DelayUntil;
		readonly List<float> m_OneShots = new List<float>();

		static readonly List<AudioSource> s_Active = new List<AudioSource>();

		static float Now { get { return Time.unscaledTime; } }

		bool Advancing { get { return !(AudioListener.pause && !ignoreListenerPause); } }

		/// Brings time up to now.
		void Sync()
		{
			float now = Now;
			float from = m_LastSync;
			m_LastSync = now;
			if (!isActiveAndEnabled) {
				// a disabled source, or one on an inactive object, is stopped
				if (m_Playing || m_OneShots.Count > 0) {
					m_Playing = false;
					m_Paused = false;
					m_Time = 0;
					m_OneShots.Clear();
				}
				s_Active.Remove(this);
				return;
			}
			if (!Advancing) return;
			if (m_Playing && !m_Paused) {
				float start = from > m_DelayUntil ? from : m_DelayUntil;
				if (now > start) {
					m_Time += (now - start) * m_Pitch;
					float len = m_audioClip != null ? m_audioClip.length : 0f;
					if (m_Time >= len || m_Time < 0) {
						if (m_Loop && len > 0) {
							m_Time %= len;
							if (m_Time < 0) m_Time += len;
						}
						else {
							m_Playing = false;
							m_Time = 0;
						}
					}
				}
			}
			for (int i = m_OneShots.Count - 1; i >= 0; i--) {
				m_OneShots[i] -= (now - from) * System.Math.Abs(m_Pitch);
				if (m_OneShots[i] <= 0) m_OneShots.RemoveAt(i);
			}
			if (!m_Playing && m_OneShots.Count == 0) s_Active.Remove(this);
		}

		/// Before AudioListener.pause changes: every sound up to now.
		internal static void SyncAll()
		{
			foreach (var s in s_Active.ToArray()) {
				if (s != null) s.Sync();
				else s_Active.Remove(s);
			}
		}

		void Activate()
		{
			if (!s_Active.Contains(this)) s_Active.Add(this);
		}

		public AudioClip clip { get { return m_audioClip; } set { Sync(); m_audioClip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { Sync(); m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { Sync(); m_Loop = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

		/// The play position in seconds.
		public float time {
			get { Sync(); return m_Time; }
			set {
				Sync();
				float len = m_audioClip != null ? m_audioClip.length : 0f;
				m_Time = value < 0 ? 0 : (value > len ? len : value);
			}
		}

		/// Playing (paused by AudioListener.pause still counts), or a one-shot sounding.
		public bool isPlaying { get { Sync(); return (m_Playing && !m_Paused) || m_OneShots.Count > 0; } }

		public void Play()
		{
			Sync();
			if (m_audioClip == null) return;
			if (!isActiveAndEnabled) {
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			if (m_Paused) {
				m_Paused = false;
				return;
			}
			if (m_Playing) m_Time = 0;
			m_Playing = true;
			m_DelayUntil = 0;
			Activate();
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			Sync();
			if (clip == null || clip.length <= 0) return;
			if (!isActiveAndEnabled) {
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			m_OneShots.Add(clip.length);
			Activate();
		}

		public void Stop()
		{
			Sync();
			m_Playing = false;
			m_Paused = false;
			m_Time = 0;
			m_OneShots.Clear();
			s_Active.Remove(this);
		}

		public void Pause()
		{
			Sync();
			if (m_Playing) m_Paused = true;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null) return;
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}

		void OnEnable()
		{
			m_LastSync = Now;
			if (m_PlayOnAwake && m_audioClip != null) Play();
		}

		void OnDisable()
		{
			Stop();
		}
	}
}
