using UnityEngine;

namespace Beldero.Utils
{
	public static class MeshUtils
	{
		// a quad over rect, uv over the whole texture
		public static Mesh SpriteMesh( Rect rect ){
			var mesh = new Mesh();
			mesh.SetSpriteMesh( null, rect, 0, new Rect( 0, 0, 1, 1 ), 0, rect );
			return mesh;
		}

		// makes mesh a quad: vertices over rect at depth z (corners: left-bottom,
		// left-top, right-top, right-bottom), uv over uv_rect (in texels of texture
		// if one is given), the uv turned by rotate quarter turns (rotated atlas
		// sprites), bounds over bounds_rect (the untrimmed sprite)
		public static Mesh SetSpriteMesh( this Mesh mesh, Texture texture, Rect rect, float z, Rect uv_rect, int rotate, Rect bounds_rect ){
			if( texture != null ){
				uv_rect = new Rect( uv_rect.x / texture.width, uv_rect.y / texture.height, uv_rect.width / texture.width, uv_rect.height / texture.height );
			}
			var uv = new Vector2[] {
				new Vector2( uv_rect.xMin, uv_rect.yMin ),
				new Vector2( uv_rect.xMin, uv_rect.yMax ),
				new Vector2( uv_rect.xMax, uv_rect.yMax ),
				new Vector2( uv_rect.xMax, uv_rect.yMin )
			};
			var turned = new Vector2[ 4 ];
			for( int i = 0; i < 4; ++i ){
				turned[ i ] = uv[ ( ( i + rotate ) % 4 + 4 ) % 4 ];
			}
			mesh.Clear();
			mesh.vertices = new Vector3[] {
				new Vector3( rect.xMin, rect.yMin, z ),
				new Vector3( rect.xMin, rect.yMax, z ),
				new Vector3( rect.xMax, rect.yMax, z ),
				new Vector3( rect.xMax, rect.yMin, z )
			};
			mesh.uv = turned;
			mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
			mesh.bounds = new Bounds( new Vector3( bounds_rect.center.x, bounds_rect.center.y, z ), new Vector3( bounds_rect.width, bounds_rect.height, 0 ) );
			return mesh;
		}

		// the box of the vertices
		public static Bounds CalculateBounds( this Mesh mesh ){
			if( mesh == null ){
				return new Bounds();
			}
			var vertices = mesh.vertices;
			if( vertices == null || vertices.Length == 0 ){
				return new Bounds();
			}
			var b = new Bounds( vertices[ 0 ], Vector3.zero );
			for( int i = 1; i < vertices.Length; ++i ){
				b.Encapsulate( vertices[ i ] );
			}
			return b;
		}

		// the rect (in the mesh's xy) that the whole texture (uv 0..1) covers,
		// for a flat sprite mesh whose uv follow x and y
		public static Rect FullUVRect( this Mesh mesh ){
			var vertices = mesh.vertices;
			var uv = mesh.uv;
			if( vertices.Length == 0 || uv.Length != vertices.Length ){
				return mesh.CalculateBounds().ToRect();
			}
			int u0 = 0, u1 = 0, v0 = 0, v1 = 0;
			for( int i = 1; i < uv.Length; ++i ){
				if( uv[ i ].x < uv[ u0 ].x ) u0 = i;
				if( uv[ i ].x > uv[ u1 ].x ) u1 = i;
				if( uv[ i ].y < uv[ v0 ].y ) v0 = i;
				if( uv[ i ].y > uv[ v1 ].y ) v1 = i;
			}
			float du = uv[ u1 ].x - uv[ u0 ].x, dv = uv[ v1 ].y - uv[ v0 ].y;
			if( du <= 0 || dv <= 0 ){
				return mesh.CalculateBounds().ToRect();
			}
			// x = x0 + u * sx, y = y0 + v * sy
			float sx = ( vertices[ u1 ].x - vertices[ u0 ].x ) / du;
			float sy = ( vertices[ v1 ].y - vertices[ v0 ].y ) / dv;
			float x0 = vertices[ u0 ].x - uv[ u0 ].x * sx;
			float y0 = vertices[ v0 ].y - uv[ v0 ].y * sy;
			return new Rect( x0, y0, sx, sy );
		}
	}
}
