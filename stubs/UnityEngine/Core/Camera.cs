// Stand-in for the Unity engine (UnityEngine): Camera (projection maths; render messages come from the frame loop) and CameraClearFlags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity's enum also has SolidColor (2, the same value as Color) and Depth (3); neither is
	/// defined in this stub, so code that names them will not build against it.
	/// </summary>
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		Nothing = 4
	}

	public sealed partial class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		float m_Aspect = -1f;

		/// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
		public static Camera main {
			get {
				foreach (Camera c in allCameras)
					if (c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		/// <summary>The camera being rendered (during OnPreRender/OnPostRender), else null.</summary>
		public static Camera current { get; internal set; }

		/// <summary>The enabled cameras of active objects.</summary>
		public static Camera[] allCameras {
			get {
				List<Camera> res = new List<Camera>();
				foreach (Object o in Runtime.FindObjects(typeof(Camera), false)) {
					Camera c = (Camera)o;
					if (c.enabled)
						res.Add(c);
				}
				return res.ToArray();
			}
		}

		// --- sizes ---

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Rect pixelRect {
			get {
				float w = TargetWidth, h = TargetHeight;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			set {
				float w = TargetWidth, h = TargetHeight;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		/// <summary>pixelWidth / pixelHeight unless set.</summary>
		public float aspect {
			get {
				if (m_Aspect > 0f)
					return m_Aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			// Here a set value of zero or less falls back to the pixel ratio; Unity returns to
			// that ratio through ResetAspect, which this stub does not define.
			set { m_Aspect = value; }
		}

		// --- matrices ---

		Matrix4x4 m_Projection;
		bool m_CustomProjection;

		public Matrix4x4 projectionMatrix {
			get { return m_CustomProjection ? m_Projection : DefaultProjection(); }
			// Once set, the matrix stays custom for good here; Unity goes back to the computed
			// projection through ResetProjectionMatrix, which this stub does not define.
			set { m_Projection = value; m_CustomProjection = true; }
		}

		Matrix4x4 DefaultProjection()
		{
			Matrix4x4 m = Matrix4x4.zero;
			float n = nearClipPlane, f = farClipPlane;
			if (orthographic) {
				float h = orthographicSize, w = h * aspect;
				m.m00 = 1f / w;
				m.m11 = 1f / h;
				m.m22 = -2f / (f - n);
				m.m23 = -(f + n) / (f - n);
				m.m33 = 1f;
			} else {
				float t = 1f / (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
				m.m00 = t / aspect;
				m.m11 = t;
				m.m22 = -(f + n) / (f - n);
				m.m23 = -2f * f * n / (f - n);
				m.m32 = -1f;
			}
			return m;
		}

		/// <summary>World to camera space (camera looks down -z, as in Unity); the transform's scale is left out.</summary>
		public Matrix4x4 worldToCameraMatrix {
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Matrix4x4 cameraToWorldMatrix {
			get { return worldToCameraMatrix.inverse; }
		}

		// --- conversions (screen in pixels, origin bottom left; z is the distance in world units in front of the camera) ---

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
			Matrix4x4 p = projectionMatrix;
			float cx = p.m00 * cam.x + p.m01 * cam.y + p.m02 * cam.z + p.m03;
			float cy = p.m10 * cam.x + p.m11 * cam.y + p.m12 * cam.z + p.m13;
			float cw = p.m30 * cam.x + p.m31 * cam.y + p.m32 * cam.z + p.m33;
			if (cw == 0f)
				cw = 1e-20f;
			return new Vector3((cx / cw + 1f) * 0.5f, (cy / cw + 1f) * 0.5f, -cam.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 p = projectionMatrix;
			float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
			Vector3 cam;
			if (orthographic || p.m32 == 0f)
				cam = new Vector3((nx - p.m03) / p.m00, (ny - p.m13) / p.m11, -z);
			else
				cam = new Vector3(nx * z / p.m00, ny * z / p.m11, -z);
			return cameraToWorldMatrix.MultiplyPoint3x4(cam);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		/// <summary>A ray from the near plane through the point (along the view direction for orthographic cameras).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir;
			if (orthographic)
				dir = transform.forward;
			else
				dir = (origin - transform.position).normalized;
			return new Ray(origin, dir);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}
