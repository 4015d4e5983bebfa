using UnityEngine;

namespace Beldero.Utils
{
	/// <summary>
	/// Component-wise vector operations and 2D/3D conversions
	/// </summary>
	public static class VectorExt
	{
		public static Vector2 Div( this Vector2 a, Vector2 b )
		{
			return new Vector2( a.x / b.x, a.y / b.y );
		}

		public static Vector2 Mul( this Vector2 a, Vector2 b )
		{
			return new Vector2( a.x * b.x, a.y * b.y );
		}

		public static Vector3 To3D( this Vector2 v, float z = 0f )
		{
			return new Vector3( v.x, v.y, z );
		}

		public static Vector2 To2D( this Vector3 v )
		{
			return new Vector2( v.x, v.y );
		}
	}

	/// <summary>
	/// Rect as methods (size, corners) and growing; Bounds to Rect
	/// </summary>
	public static class RectExt
	{
		public static Vector2 size( this Rect r )
		{
			return new Vector2( r.width, r.height );
		}

		public static Vector2 min( this Rect r )
		{
			return new Vector2( r.xMin, r.yMin );
		}

		public static Vector2 max( this Rect r )
		{
			return new Vector2( r.xMax, r.yMax );
		}

		/// <summary>
		/// Corner: ix, iy = 0 - min side, 1 - max side
		/// </summary>
		public static Vector2 vertex( this Rect r, int ix, int iy )
		{
			return new Vector2( ix == 0 ? r.xMin : r.xMax, iy == 0 ? r.yMin : r.yMax );
		}

		public static Rect Encapsulate( this Rect r, Vector2 p )
		{
			float x0 = Mathf.Min( r.xMin, p.x );
			float y0 = Mathf.Min( r.yMin, p.y );
			float x1 = Mathf.Max( r.xMax, p.x );
			float y1 = Mathf.Max( r.yMax, p.y );
			return new Rect( x0, y0, x1 - x0, y1 - y0 );
		}

		/// <summary>
		/// XY projection of the bounds
		/// </summary>
		public static Rect ToRect( this Bounds b )
		{
			Vector3 min = b.min;
			Vector3 size = b.size;
			return new Rect( min.x, min.y, size.x, size.y );
		}
	}

	public static class TextureExt
	{
		public static Vector2 size( this Texture tex )
		{
			return new Vector2( tex.width, tex.height );
		}
	}

	public static class TransformExt
	{
		/// <summary>
		/// Point p given in the local space of 'from' to the local space of tfm
		/// </summary>
		public static Vector3 InverseTransformPoint( this Transform tfm, Vector3 p, Transform from )
		{
			if( from != null ){
				p = from.TransformPoint( p );
			}
			return tfm.InverseTransformPoint( p );
		}
	}
}
