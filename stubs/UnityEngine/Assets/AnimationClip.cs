// Stand-in for the Unity engine (UnityEngine): AnimationClip, AnimationEvent, WrapMode (no curves are played)
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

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
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		public Bounds localBounds;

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
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;

		public AnimationEvent() { }
	}
}
