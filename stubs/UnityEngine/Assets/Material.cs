// Stand-in for the Unity engine (UnityEngine): Material
namespace UnityEngine
{
	public class Material : Object { }
}
