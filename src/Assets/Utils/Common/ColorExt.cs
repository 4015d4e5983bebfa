/*
 * Extension helpers for colours: replacing alpha on a copy, exact Color32 equality, rounded
 * channel products and 0xRRGGBBAA packing.
 */
using UnityEngine;

namespace Beldero.Utils
{
	public static class ColorExt
	{
		public static Color SetA( this Color c, float a ){
			c.a = a;
			return c;
		}

		public static bool SameAs( this Color32 a, Color32 b ){
			return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
		}

		// channel by channel, as a tint
		public static Color32 Multiply( this Color32 a, Color32 b ){
			// Adding 127 before dividing rounds to the nearest byte, so 255 keeps the other
			// channel and 128 * 128 gives 64.
			return new Color32(
				(byte)( ( a.r * b.r + 127 ) / 255 ),
				(byte)( ( a.g * b.g + 127 ) / 255 ),
				(byte)( ( a.b * b.b + 127 ) / 255 ),
				(byte)( ( a.a * b.a + 127 ) / 255 ) );
		}

		// 0xRRGGBBAA
		public static int ToRGBA( this Color32 c ){
			// A red value of 128 or more sets the sign bit, and FromRGBA still round-trips because
			// each byte cast keeps only the low 8 bits.
			return c.r << 24 | c.g << 16 | c.b << 8 | c.a;
		}

		public static Color32 FromRGBA( int rgba ){
			return new Color32( (byte)( rgba >> 24 ), (byte)( rgba >> 16 ), (byte)( rgba >> 8 ), (byte)rgba );
		}
	}
}
