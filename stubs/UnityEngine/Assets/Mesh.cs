// Stand-in for the Unity engine (UnityEngine): Mesh
namespace UnityEngine
{
	public class Mesh : Object { }
}
