// Stand-in for the Unity engine (UnityEngine): Camera
namespace UnityEngine
{
	public sealed class Camera : Behaviour { public static Camera main; }
}
