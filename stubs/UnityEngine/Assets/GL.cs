// Stand-in for the Unity engine (UnityEngine): GL (immediate drawing: matrix state kept, nothing drawn)
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GL
	{
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;
		public const int LINES = 1;
		public const int LINE_STRIP = 2;

		static readonly Stack<Matrix4x4> s_Stack = new Stack<Matrix4x4>();
		static int s_Mode = -1;
		static int s_Vertices;

		public static Matrix4x4 modelview = Matrix4x4.identity;
		public static Matrix4x4 projection = Matrix4x4.identity;
		public static bool wireframe;
		public static bool sRGBWrite;
		public static bool invertCulling;

		public static void PushMatrix() { s_Stack.Push(modelview); s_Stack.Push(projection); }

		public static void PopMatrix()
		{
			if (s_Stack.Count < 2) return;
			projection = s_Stack.Pop();
			modelview = s_Stack.Pop();
		}

		public static void LoadOrtho() { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(0, 1, 0, 1, -1, 100); }
		public static void LoadPixelMatrix() { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(0, Screen.width, 0, Screen.height, -1, 1); }
		public static void LoadIdentity() { modelview = Matrix4x4.identity; }
		public static void LoadProjectionMatrix(Matrix4x4 mat) { projection = mat; }
		public static void MultMatrix(Matrix4x4 mat) { modelview = modelview * mat; }

		/// A primitive between Begin and End: its vertices are counted, not drawn.
		public static void Begin(int mode) { s_Mode = mode; s_Vertices = 0; }
		public static void End() { s_Mode = -1; }
		public static void Vertex3(float x, float y, float z) { if (s_Mode >= 0) s_Vertices++; }
		public static void Vertex(Vector3 v) { if (s_Mode >= 0) s_Vertices++; }
		public static void TexCoord2(float x, float y) { }
		public static void TexCoord3(float x, float y, float z) { }
		public static void TexCoord(Vector3 v) { }
		public static void MultiTexCoord2(int unit, float x, float y) { }
		public static void Color(Color c) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
		public static void Viewport(Rect pixelRect) { }
		public static void Flush() { }
		public static void IssuePluginEvent(int eventID) { }
	}

	/// Draw calls: kept as nothing (Blit makes the target active, as Unity leaves it).
	public sealed class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest) { RenderTexture.active = dest; }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { RenderTexture.active = dest; }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { RenderTexture.active = dest; }
		public static void Blit(Texture source, Material mat) { RenderTexture.active = null; }
		public static void Blit(Texture source, Material mat, int pass) { RenderTexture.active = null; }
		public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
	}
}
