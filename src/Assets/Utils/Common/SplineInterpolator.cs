using UnityEngine;

namespace Beldero.Utils
{
	public enum SplineType
	{
		Linear,
		Hermite
	}

	/// <summary>
	/// Weights of four control points p0..p3 for a point of the curve between p1 (t = 0) and p2 (t = 1):
	/// point = p0 * w.x + p1 * w.y + p2 * w.z + p3 * w.w
	/// </summary>
	public class SplineInterpolator
	{
		public SplineType spline_type;
		/// <summary>
		/// Hermite: 1 - straight segments, 0 - Catmull-Rom, negative - rounder
		/// </summary>
		public float tension;
		/// <summary>
		/// Hermite: positive - towards the first segment, negative - towards the last one
		/// </summary>
		public float bias;

		public SplineInterpolator( SplineType spline_type = SplineType.Hermite )
		{
			this.spline_type = spline_type;
		}

		public Vector4 this[float t]
		{
			get
			{
				if( spline_type == SplineType.Linear ){
					return new Vector4( 0f, 1f - t, t, 0f );
				}

				float t2 = t * t;
				float t3 = t2 * t;
				float a0 = 2f * t3 - 3f * t2 + 1f;
				float a1 = t3 - 2f * t2 + t;
				float a2 = t3 - t2;
				float a3 = -2f * t3 + 3f * t2;

				// tangents: m0 = k0 * (p1 - p0) + k1 * (p2 - p1), m1 = k0 * (p2 - p1) + k1 * (p3 - p2)
				float k = ( 1f - tension ) * 0.5f;
				float k0 = k * ( 1f + bias );
				float k1 = k * ( 1f - bias );

				float w0 = -a1 * k0;
				float w1 = a0 + a1 * ( k0 - k1 ) - a2 * k0;
				float w2 = a3 + a1 * k1 + a2 * ( k0 - k1 );
				float w3 = a2 * k1;
				return new Vector4( w0, w1, w2, w3 );
			}
		}
	}
}
