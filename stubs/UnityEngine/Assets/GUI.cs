// Stand-in for the Unity engine (UnityEngine): GUILayout, GUILayoutOption, GUIStyle, GUIStyleState (immediate GUI: state kept, nothing drawn, nothing clicked)
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public string name = "";
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();

		public GUIStyle() { }

		public static GUIStyle none { get { return new GUIStyle(); } }
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUILayout
	{
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
	}
}
