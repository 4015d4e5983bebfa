// Stand-in for the Unity engine (UnityEngine): Renderer
namespace UnityEngine
{
	public class Renderer : Component { }
}
