// Stand-in for the Unity engine (UnityEngine): Animator
namespace UnityEngine
{
	public class Animator : Behaviour { }
}
