// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, the base of the project's scripts.
using System.Collections;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		// Start has been sent
		internal bool m_Started;

		/// <summary>Runs the routine at once up to its first yield; the frame loop resumes it.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine, null);
		}

		public void StopAllCoroutines() { Coroutines.StopAll(this); }

		/// <summary>Calls the method of this script after time seconds of game time.</summary>
		public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
	}
}
