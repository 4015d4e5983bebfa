// Stand-in for the Unity engine (UnityEngine): AudioClip
namespace UnityEngine
{
	public class AudioClip : Object { }
}
