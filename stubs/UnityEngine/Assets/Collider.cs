// Stand-in for the Unity engine (UnityEngine): Collider
namespace UnityEngine
{
	public class Collider : Component { }
}
