// Stand-in for the Unity engine (UnityEngine): AnimationClip, AnimationEvent, WrapMode (no curves are played)
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	/// A clip is its name, length (settable: there are no curves to measure), frame rate, wrap mode and events.
	public class AnimationClip : Object
	{
		[SerializeField] float m_Length;
		[SerializeField] float m_SampleRate = 60f;
		[SerializeField] WrapMode m_WrapMode = WrapMode.Default;
		[SerializeField] bool m_Legacy = true;
		[SerializeField] List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public AnimationClip()
		{
			name = "";
		}

		public float length { get { return m_Length; } set { m_Length = value < 0 ? 0 : value; } }
		public float frameRate { get { return m_SampleRate; } set { m_SampleRate = value; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }
		public bool empty { get { return m_Length <= 0; } }
		public Bounds localBounds;

		public AnimationEvent[] events {
			get { return m_Events.ToArray(); }
			set { m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
		}

		public void AddEvent(AnimationEvent evt)
		{
			m_Events.Add(evt);
			m_Events.Sort((a, b) => a.time.CompareTo(b.time));
		}

		/// No curves: nothing to sample into the object.
		public void SampleAnimation(GameObject go, float time) { }

		/// A copy of the clip (Instantiate).
		internal AnimationClip CloneClip()
		{
			var copy = new AnimationClip();
			copy.name = name;
			copy.m_Length = m_Length;
			copy.m_SampleRate = m_SampleRate;
			copy.m_WrapMode = m_WrapMode;
			copy.m_Legacy = m_Legacy;
			copy.m_Events = new List<AnimationEvent>(m_Events);
			copy.localBounds = localBounds;
			return copy;
		}
	}

	[System.Serializable]
	public sealed class AnimationEvent
	{
		public float time;
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;

		public AnimationEvent() { }

		public AnimationState animationState { get; internal set; }
		public bool isFiredByLegacy { get { return animationState != null; } }
		public bool isFiredByAnimator { get { return animationState == null; } }
	}
}
