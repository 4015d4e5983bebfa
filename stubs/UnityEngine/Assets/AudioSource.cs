// Stand-in for the Unity engine (UnityEngine): AudioSource
namespace UnityEngine
{
	public class AudioSource : Behaviour { }
}
