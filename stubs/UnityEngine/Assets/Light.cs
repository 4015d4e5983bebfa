// Stand-in for the Unity engine (UnityEngine): Light
namespace UnityEngine
{
	public class Light : Behaviour { }
}
