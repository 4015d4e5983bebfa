using UnityEngine;

namespace Beldero.Utils
{
	// Touches of the pointer on sprite meshes
	public static partial class ObjectUtils
	{
		/// <summary>
		/// The pointer of MouseEmulator touches the sprite (see the form with a ray)
		/// </summary>
		public static bool DetectSpriteCollision( Transform tfm, float alpha )
		{
			MouseEmulator mouse = MouseEmulator.Instance;
			if( mouse == null ){
				return false;
			}
			Ray ray = new Ray( mouse.GetPos(), Vector3.forward );
			return DetectSpriteCollision( tfm, alpha, ray, Mathf.Infinity, default(Bounds) );
		}

		/// <summary>
		/// The ray hits the visible sprite within distance: its mesh, or the local 'bounds' when they are not empty.
		/// alpha >= 0: the alpha of the main texture at the hit must exceed it
		/// </summary>
		public static bool DetectSpriteCollision( Transform tfm, float alpha, Ray ray, float distance, Bounds bounds )
		{
			return SpriteCollisionDistance( tfm, alpha, ray, distance, bounds ) >= 0;
		}

		/// <summary>
		/// Distance along the ray to the hit of the sprite, -1 if none (see DetectSpriteCollision)
		/// </summary>
		internal static float SpriteCollisionDistance( Transform tfm, float alpha, Ray ray, float distance, Bounds bounds )
		{
			// An inactive object, or one with a missing or disabled renderer, is never hit.
			if( tfm == null || !tfm.gameObject.activeInHierarchy ){
				return -1;
			}
			Renderer rndr = tfm.GetComponent<Renderer>();
			if( rndr == null || !rndr.enabled ){
				return -1;
			}

			// The test runs in local space, so bounds and vertices are used untransformed. Because
			// t is then in local units, the distance is recomputed in world space below.
			Matrix4x4 to_local = tfm.worldToLocalMatrix;
			Vector3 origin = to_local.MultiplyPoint3x4( ray.origin );
			Vector3 dir = to_local.MultiplyVector( ray.direction );

			bool hit = false;
			float t = 0;
			Vector2 uv = Vector2.zero;
			bool has_uv = false;

			// A zero size, as with default(Bounds), means the mesh is tested instead.
			if( bounds.size != Vector3.zero ){
				hit = RayBounds( origin, dir, bounds, out t );
			}else{
				Mesh mesh = GetMesh( tfm.gameObject );
				if( mesh == null ){
					return -1;
				}
				hit = RayMesh( origin, dir, mesh, out t, out uv, out has_uv );
			}
			if( !hit ){
				return -1;
			}

			Vector3 world_hit = tfm.localToWorldMatrix.MultiplyPoint3x4( origin + dir * t );
			float world_distance = ( world_hit - ray.origin ).magnitude;
			if( world_distance > distance ){
				return -1;
			}

			// A negative alpha skips the transparency test. The hit also counts when there is no
			// uv, no material, or no readable Texture2D.
			if( alpha >= 0 && has_uv ){
				Texture2D tex = rndr.sharedMaterial != null ? rndr.sharedMaterial.mainTexture as Texture2D : null;
				// GetPixelBilinear needs a readable texture, which is why isReadable is checked
				// first.
				if( tex != null && tex.isReadable && tex.GetPixelBilinear( uv.x, uv.y ).a <= alpha ){
					return -1;
				}
			}
			return world_distance;
		}

		// Nearest triangle hit (Moller-Trumbore), t along dir, with the interpolated uv
		static bool RayMesh( Vector3 origin, Vector3 dir, Mesh mesh, out float t, out Vector2 uv, out bool has_uv )
		{
			t = float.MaxValue;
			uv = Vector2.zero;
			Vector3[] vertices = mesh.vertices;
			Vector2[] uvs = mesh.uv;
			int[] triangles = mesh.triangles;
			// UVs are used only when there is exactly one per vertex.
			has_uv = uvs != null && uvs.Length == vertices.Length;

			bool hit = false;
			for( int i = 0; i + 2 < triangles.Length; i += 3 ){
				int i0 = triangles[i], i1 = triangles[i + 1], i2 = triangles[i + 2];
				Vector3 e1 = vertices[i1] - vertices[i0];
				Vector3 e2 = vertices[i2] - vertices[i0];
				Vector3 p = Vector3.Cross( dir, e2 );
				float det = Vector3.Dot( e1, p );
				// A determinant near zero means the ray is parallel to the triangle's plane.
				if( Mathf.Abs( det ) < 1e-12f ){
					continue;
				}
				float inv_det = 1f / det;
				Vector3 s = origin - vertices[i0];
				float u = Vector3.Dot( s, p ) * inv_det;
				if( u < 0f || u > 1f ){
					continue;
				}
				Vector3 q = Vector3.Cross( s, e1 );
				float v = Vector3.Dot( dir, q ) * inv_det;
				if( v < 0f || u + v > 1f ){
					continue;
				}
				float ti = Vector3.Dot( e2, q ) * inv_det;
				// Hits behind the origin are dropped, and only a nearer hit replaces the current
				// one.
				if( ti < 0f || ti >= t ){
					continue;
				}
				t = ti;
				hit = true;
				if( has_uv ){
					uv = uvs[i0] * ( 1f - u - v ) + uvs[i1] * u + uvs[i2] * v;
				}
			}
			return hit;
		}

		// Slab test, t along dir of the entry point (0 if the origin is inside)
		static bool RayBounds( Vector3 origin, Vector3 dir, Bounds bounds, out float t )
		{
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;
			// Because t0 starts at 0, boxes behind the origin are missed and an origin inside the
			// box gives t = 0.
			float t0 = 0f, t1 = float.MaxValue;
			for( int a = 0; a < 3; a++ ){
				// On an axis the ray runs parallel to, it can only hit if the origin lies within
				// that slab.
				if( Mathf.Abs( dir[a] ) < 1e-12f ){
					if( origin[a] < min[a] || origin[a] > max[a] ){
						t = 0;
						return false;
					}
					continue;
				}
				float ta = ( min[a] - origin[a] ) / dir[a];
				float tb = ( max[a] - origin[a] ) / dir[a];
				if( ta > tb ){ float tmp = ta; ta = tb; tb = tmp; }
				t0 = Mathf.Max( t0, ta );
				t1 = Mathf.Min( t1, tb );
				if( t0 > t1 ){
					t = 0;
					return false;
				}
			}
			t = t0;
			return true;
		}
	}
}
