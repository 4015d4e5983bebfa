// Stand-in for the Unity engine (UnityEngine): LayerMask with Unity's built-in layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		/// <summary>The index of a built-in layer, -1 for other names.</summary>
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_Names.Length; i++)
				if (s_Names[i].Length > 0 && s_Names[i] == layerName)
					return i;
			return -1;
		}
	}
}
