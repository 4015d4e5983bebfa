// Stand-in for the Unity engine (UnityEngine): AudioListener
namespace UnityEngine
{
	public class AudioListener : Behaviour { }
}
