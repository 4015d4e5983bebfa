// Stand-in for the Unity engine (UnityEngine): Light, LightType (state only)
namespace UnityEngine
{
	public enum LightType { Point = 2 }

	public sealed class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
	}
}
