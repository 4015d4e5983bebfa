// Stand-in for the Unity engine (UnityEngine): TextAsset
namespace UnityEngine
{
	public class TextAsset : Object { }
}
