// Stand-in for the Unity engine (UnityEngine): GL (immediate drawing: matrix state kept, nothing drawn)
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GL
	{
		public const int QUADS = 7;

		static readonly Stack<Matrix4x4> s_Stack = new Stack<Matrix4x4>();
		static int s_Mode = -1;
		static int s_Vertices;

		public static Matrix4x4 modelview = Matrix4x4.identity;
		public static Matrix4x4 projection = Matrix4x4.identity;

		public static void PushMatrix() { s_Stack.Push(modelview); s_Stack.Push(projection); }

		public static void PopMatrix()
		{
			if (s_Stack.Count < 2) return;
			projection = s_Stack.Pop();
			modelview = s_Stack.Pop();
		}

		public static void LoadOrtho() { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(0, 1, 0, 1, -1, 100); }
		public static void LoadPixelMatrix() { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(0, Screen.width, 0, Screen.height, -1, 1); }

		/// A primitive between Begin and End: its vertices are counted, not drawn.
		public static void Begin(int mode) { s_Mode = mode; s_Vertices = 0; }
		public static void End() { s_Mode = -1; }
		public static void Vertex3(float x, float y, float z) { if (s_Mode >= 0) s_Vertices++; }
		public static void TexCoord2(float x, float y) { }
	}

	/// Draw calls: kept as nothing.
	public sealed class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
	}
}
