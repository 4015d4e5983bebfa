// Stand-in for the Unity engine (UnityEngine): Host
namespace UnityEngine
{
	public static partial class Host { }
}
