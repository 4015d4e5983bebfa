/*
 * Integer pair with value equality, component min and max, an exact implicit cast to Vector2 and a
 * flooring cast back.
 */
using UnityEngine;

namespace Beldero.Utils
{
	/// integer 2D point / size (tile index, pixmap size, pixel position)
	public struct Vector2i
	{
		public int x;
		public int y;

		public Vector2i( int x, int y ){
			this.x = x;
			this.y = y;
		}

		public int min { get { return x < y ? x : y; } }
		public int max { get { return x > y ? x : y; } }

		public override bool Equals( object other ){
			return other is Vector2i && this == (Vector2i)other;
		}

		public override int GetHashCode(){
			// Each coordinate is scaled by its own constant before the XOR, so (1,2) and (2,1)
			// hash differently; overflow wraps silently.
			return x * 73856093 ^ y * 19349663;
		}

		public override string ToString(){
			return "(" + x + ", " + y + ")";
		}

		public static bool operator ==( Vector2i a, Vector2i b ){
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=( Vector2i a, Vector2i b ){
			return a.x != b.x || a.y != b.y;
		}

		public static implicit operator Vector2( Vector2i v ){
			return new Vector2( v.x, v.y );
		}

		// the pixel that holds the point
		public static explicit operator Vector2i( Vector2 v ){
			// Floors instead of truncating, so (-0.5, 1.9) maps to (-1, 1).
			return new Vector2i( Mathf.FloorToInt( v.x ), Mathf.FloorToInt( v.y ) );
		}
	}
}
