// Stand-in for the Unity engine (UnityEngine): AnimationClip
namespace UnityEngine
{
	public class AnimationClip : Object { }
}
