// Stand-in for the Unity engine (UnityEngine): RenderTexture
namespace UnityEngine
{
	public class RenderTexture : Texture { }
}
