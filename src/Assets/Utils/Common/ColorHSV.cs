/*
 * Converts between RGB and hue, saturation and value through explicit casts, with hue stored as a
 * fraction of the colour wheel split into six sectors.
 */
using UnityEngine;

namespace Beldero.Utils
{
	/// <summary>
	/// Colour as hue, saturation, value and alpha, each in [0;1]
	/// </summary>
	public struct ColorHSV
	{
		public float h;
		public float s;
		public float v;
		public float a;

		public ColorHSV( float h, float s, float v, float a = 1f )
		{
			this.h = h;
			this.s = s;
			this.v = v;
			this.a = a;
		}

		/// <summary>
		/// Hue wrapped into [0;1), the rest clamped to [0;1]
		/// </summary>
		public void Sanitize()
		{
			// Floor also wraps negative hues, so -0.25 becomes 0.75.
			h = h - Mathf.Floor( h );
			s = Mathf.Clamp01( s );
			v = Mathf.Clamp01( v );
			a = Mathf.Clamp01( a );
		}

		public static explicit operator ColorHSV( Color c )
		{
			float max = Mathf.Max( c.r, Mathf.Max( c.g, c.b ) );
			float min = Mathf.Min( c.r, Mathf.Min( c.g, c.b ) );
			float d = max - min;

			float h = 0f;
			// A grey colour (max equals min) keeps hue 0, and its saturation is also 0.
			if( d > 0f ){
				if( max == c.r ){
					h = ( c.g - c.b ) / d;
					// A negative (g - b)/d from a red maximum is moved into the last sector by
					// adding six.
					if( h < 0f ) h += 6f;
				}else if( max == c.g ){
					h = ( c.b - c.r ) / d + 2f;
				}else{
					h = ( c.r - c.g ) / d + 4f;
				}
				h /= 6f;
			}
			float s = max > 0f ? d / max : 0f;
			return new ColorHSV( h, s, max, c.a );
		}

		public static explicit operator Color( ColorHSV hsv )
		{
			// Hue is wrapped before scaling, so 0.25 and 1.25 both give 1.5, which is the sector
			// where g is the chroma c and r is half of it.
			float h = ( hsv.h - Mathf.Floor( hsv.h ) ) * 6f;
			float v = hsv.v;
			float c = v * hsv.s;
			float x = c * ( 1f - Mathf.Abs( h % 2f - 1f ) );
			float m = v - c;

			float r, g, b;
			if( h < 1f ){ r = c; g = x; b = 0; }
			else if( h < 2f ){ r = x; g = c; b = 0; }
			else if( h < 3f ){ r = 0; g = c; b = x; }
			else if( h < 4f ){ r = 0; g = x; b = c; }
			else if( h < 5f ){ r = x; g = 0; b = c; }
			else{ r = c; g = 0; b = x; }

			return new Color( r + m, g + m, b + m, hsv.a );
		}

		public static explicit operator Color32( ColorHSV hsv )
		{
			return (Color32)(Color)hsv;
		}
	}
}
