// Stand-in for the Unity engine (UnityEngine): AudioListener
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		static bool s_Pause;

		/// The master volume (0 to 1).
		public static float volume = 1f;

		/// Pauses every AudioSource that does not ignore it.
		public static bool pause {
			get { return s_Pause; }
			set {
				if (value == s_Pause) return;
				AudioSource.SyncAll();
				s_Pause = value;
			}
		}
	}
}
