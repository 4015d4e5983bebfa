/*
 * Resizes a pixmap in two separable passes: first along rows to the new width, then along columns
 * to the new height. It uses a quadratic B-spline kernel that is stretched by the scale ratio when
 * shrinking. CalcKernels fills thread-static tables of tap ranges and weights and skips the work
 * when step, start and length match the cached key. The resamplers read those tables only after
 * calling it. Output buffers come from the caller's two scratch pixmaps through
 * ConservativeChoice, so the result is always taken from them.
 */
using System;

public static class MagicKernelLite
{
	/// <summary>
	/// Weighted-sum sink for the generic resamplers. Add gets each tap's value and weight, and
	/// Finish yields the output value. ResampleConservative calls Finish once before any Add and
	/// then after each pixel's taps, so it relies on Finish also starting a fresh sum.
	/// </summary>
	public abstract class Accumulator<T,TCoef>
	{
		public abstract void Add( T v, TCoef w );
		public abstract T Finish();
	}

	[ThreadStatic]
	private static KernelAddressor[] addressorsF = null;
	[ThreadStatic]
	private static float[] weightsF = null;
	[ThreadStatic]
	private static float key_stepF;
	[ThreadStatic]
	private static float key_startF;
	[ThreadStatic]
	private static int key_lenF = -1;

	[ThreadStatic]
	internal static KernelAddressor[] addressorsD = null;
	[ThreadStatic]
	internal static double[] weightsD = null;
	[ThreadStatic]
	private static double key_stepD;
	[ThreadStatic]
	private static double key_startD;
	[ThreadStatic]
	private static int key_lenD = -1;

	/// <summary>
	/// Tap range of one output index: source indices Min through Max inclusive, which may lie
	/// outside the image and are clamped by the caller. addr is the offset of its first of
	/// Max-Min+1 weights.
	/// </summary>
	internal struct KernelAddressor
	{
		public int Min;
		public int Max;
		public int addr;
	}

	/// <summary>
	/// Builds tables for outputs 0..len-1, with output i centered at source coordinate start +
	/// i*step. Arrays grow when too short but never shrink, so they may be longer than len.
	/// </summary>
	private static void CalcKernels( float step, float start, int len ){
		if( step == key_stepF && start == key_startF && len == key_lenF ){
			return;
		}
		key_stepF = step;
		key_startF = start;
		key_lenF = len;
		var kernels = addressorsF;
		var weights = weightsF;
		const int ADDRESSORS_DEFAULT_SIZE = 4096;
		const int WEIGHTS_DEFAULT_SIZE = 16384;
		if( kernels == null || kernels.Length < len ){
			kernels = new KernelAddressor[ Math.Max( len, ADDRESSORS_DEFAULT_SIZE ) ];
			addressorsF = kernels;
		}
		var k = new KernelAddressor();
		int addr = 0;
		// Upsampling keeps the kernel at unit width: three taps around the nearest source pixel,
		// weighted by the spline at distances -1-v, -v and 1-v, which always sum to one. Example:
		// step 0.5 and start -0.25 give, for i = 0, x = -0.25, ix = 0 and taps -1..1 weighted
		// 0.28125, 0.6875, 0.03125.
		if( step < 1 ){
			int wlen = len * 3;
			if( weights == null || weights.Length < wlen ){
				weights = new float[ Math.Max( wlen, WEIGHTS_DEFAULT_SIZE ) ];
				weightsF = weights;
			}
			for( int i=0; i<len; ++i ){
				float x = start + i * step;
				int ix = (int)Math.Round( x );
				k.Min = ix - 1;
				k.Max = ix + 1;
				k.addr = addr;
				float v = x - ix;
				float v1 = v - 0.5f;
				float v2 = v + 0.5f;
				weights[ addr++ ] = 0.5f * v1 * v1;
				weights[ addr++ ] = 0.75f - v * v;
				weights[ addr++ ] = 0.5f * v2 * v2;
				kernels[ i ] = k;
			}
		}else{
			int wlen = (int)Math.Ceiling( len * ( step * 3 + 1 ) );
			if( weights == null || weights.Length < wlen ){
				weights = new float[ Math.Max( wlen, WEIGHTS_DEFAULT_SIZE ) ];
				weightsF = weights;
			}
			for( int i=0; i<len; ++i ){
				float x = start + i * step;
				float f = 1.5f * step;
				k.Min = (int)Math.Ceiling( x - f );
				k.Max = (int)Math.Floor( x + f );
				k.addr = addr;
				int wlenk = k.Max - k.Min + 1;
				float sum = 0;
				for( int n = k.Min; n <= k.Max; ++n ){
					float w = Weight( ( n - x ) / step );
					weights[ addr++ ] = w;
					sum += w;
				}
				float isum = 1 / sum;
				for( int n = addr - wlenk; n < addr; ++n ){
					weights[ n ] *= isum;
				}
				kernels[ i ] = k;
			}
		}
	}

	/// <summary>
	/// Quadratic B-spline: 0 outside [-1.5, 1.5], 0.75 - x² in the middle and 0.5*(|x|-1.5)²
	/// outside it. So Weight(0) = 0.75 and Weight(±1) = 0.125, and samples at unit spacing add up
	/// to one.
	/// </summary>
	public static float Weight( float x ){
		if( x < -1.5f || x > 1.5f ){
			return 0;
		}
		if( x < -0.5f ){
			float v = x + 1.5f;
			return 0.5f * v * v;
		}else if( x > 0.5f ){
			float v = x - 1.5f;
			return 0.5f * v * v;
		}else{
			return 0.75f - x * x;
		}
	}

	/// <summary>
	/// Output size is round(xf*w) by round(yf*h). pm1 and pm2 are the caller's scratch pixmaps,
	/// which may be created or given new arrays here. The result is one of them, and its array may
	/// be longer than w*h.
	/// </summary>
	public static Beldero.Utils.Pixmap<T> ResampleConservative<T>( Beldero.Utils.Pixmap<T> pm, Accumulator<T,float> acc, float xf, float yf, ref Beldero.Utils.Pixmap<T> pm1, ref Beldero.Utils.Pixmap<T> pm2 ){
		int hi = pm.h;
		int wo = (int)Math.Round( xf * pm.w );
		int ho = (int)Math.Round( yf * pm.h );
		int lena = wo * hi;
		int lenb = wo * ho;
		// Local copies of the scratch lengths; ConservativeChoice sets the one it hands out to -1
		// so the second pass can't take the buffer it reads from.
		int l1 = pm1 != null ? pm1.pixels.Length : 0;
		int l2 = pm2 != null ? pm2.pixels.Length : 0;
		acc.Finish();
		Beldero.Utils.Pixmap<T> a, b;
		// Horizontal pass into a wo x hi buffer; with xf 1 the input itself serves as the
		// intermediate.
		if( xf != 1 ){
			a = ConservativeChoice( lena, ref pm1, ref l1, ref pm2, ref l2 );
			a.w = wo;
			a.h = hi;
			var src = pm;
			var dest = a;
			int srcXMax = src.w - 1;
			// Output column i maps to source coordinate (i+0.5)/xf - 0.5 = i*rcpf + off, aligning
			// pixel centers. For example, xf 0.5 gives rcpf 2 and off 0.5, so column 0 centers
			// between source columns 0 and 1.
			float rcpf = 1 / xf;
			float off = ( rcpf - 1 ) * 0.5f;
			int outerLength = dest.w;
			CalcKernels( rcpf, off, outerLength );
			// Read after CalcKernels, which may have replaced the arrays.
			var kernels = addressorsF;
			var weights = weightsF;
			var srcArr = src.pixels;
			int srcw = src.w;
			var destArr = dest.pixels;
			int destw = dest.w;
			for( int y = 0, yM = src.h; y < yM; ++y ){
				// Kernels are stored in output order, so walking kaddr from 0 reaches each
				// kernel's weights at its addr. It restarts per row because every row uses the
				// same kernels.
				int kaddr = 0;
				for( int i = 0; i < outerLength; ++i ){
					var kernel = kernels[ i ];
					for( int n = kernel.Min; n <= kernel.Max; ++n ){
						// Taps past either edge repeat the border pixel.
						int l = n < 0 ? 0 : n > srcXMax ? srcXMax : n;
						acc.Add( srcArr[ l + y * srcw ], weights[ kaddr ++ ] );
					}
					destArr[ i + y * destw ] = acc.Finish();
				}
			}
		}else{
			a = pm;
		}
		// Vertical pass from a into b. CalcKernels is called again with the y parameters and
		// replaces the x tables unless the key matches.
		if( yf != 1 ){
			b = ConservativeChoice( lenb, ref pm1, ref l1, ref pm2, ref l2 );
			b.w = wo;
			b.h = ho;
			var src = a;
			var dest = b;
			int srcYMax = src.h - 1;
			float rcpf = 1 / yf;
			float off = ( rcpf - 1 ) * 0.5f;
			int outerLength = dest.h;
			CalcKernels( rcpf, off, outerLength );
			var kernels = addressorsF;
			var weights = weightsF;
			var srcArr = src.pixels;
			int srcw = src.w;
			var destArr = dest.pixels;
			int destw = dest.w;
			for( int x = 0, x0 = src.w; x < x0; ++x ){
				int kaddr = 0;
				for( int i = 0; i < outerLength; ++i ){
					var kernel = kernels[ i ];
					for( int n = kernel.Min; n <= kernel.Max; ++n ){
						int l = n < 0 ? 0 : n > srcYMax ? srcYMax : n;
						acc.Add( srcArr[ x + l * srcw ], weights[ kaddr ++ ] );
					}
					destArr[ x + i * destw ] = acc.Finish();
				}
			}
		}else if( xf == 1 ){
			b = ConservativeChoice( lenb, ref pm1, ref l1, ref pm2, ref l2 );
			b.w = wo;
			b.h = ho;
			Array.Copy( a.pixels, b.pixels, a.count );
		}else{
			b = a;
		}
		return b;
	}

	/// <summary>
	/// Double-precision twin of the float CalcKernels, with its own key and tables.
	/// </summary>
	internal static void CalcKernels( double step, double start, int len ){
		if( step == key_stepD && start == key_startD && len == key_lenD ){
			return;
		}
		key_stepD = step;
		key_startD = start;
		key_lenD = len;
		var kernels = addressorsD;
		var weights = weightsD;
		const int ADDRESSORS_DEFAULT_SIZE = 4096;
		const int WEIGHTS_DEFAULT_SIZE = 16384;
		if( kernels == null || kernels.Length < len ){
			kernels = new KernelAddressor[ Math.Max( len, ADDRESSORS_DEFAULT_SIZE ) ];
			addressorsD = kernels;
		}
		var k = new KernelAddressor();
		int addr = 0;
		if( step < 1 ){
			int wlen = len * 3;
			if( weights == null || weights.Length < wlen ){
				weights = new double[ Math.Max( wlen, WEIGHTS_DEFAULT_SIZE ) ];
				weightsD = weights;
			}
			for( int i=0; i<len; ++i ){
				double x = start + i * step;
				int ix = (int)Math.Round( x );
				k.Min = ix - 1;
				k.Max = ix + 1;
				k.addr = addr;
				double v = x - ix;
				double v1 = v - 0.5;
				double v2 = v + 0.5;
				weights[ addr++ ] = 0.5 * v1 * v1;
				weights[ addr++ ] = 0.75 - v * v;
				weights[ addr++ ] = 0.5 * v2 * v2;
				kernels[ i ] = k;
			}
		}else{
			int wlen = (int)Math.Ceiling( len * ( step * 3 + 1 ) );
			if( weights == null || weights.Length < wlen ){
				weights = new double[ Math.Max( wlen, WEIGHTS_DEFAULT_SIZE ) ];
				weightsD = weights;
			}
			for( int i=0; i<len; ++i ){
				double x = start + i * step;
				double f = 1.5 * step;
				k.Min = (int)Math.Ceiling( x - f );
				k.Max = (int)Math.Floor( x + f );
				k.addr = addr;
				int wlenk = k.Max - k.Min + 1;
				double sum = 0;
				for( int n = k.Min; n <= k.Max; ++n ){
					double w = Weight( ( n - x ) / step );
					weights[ addr++ ] = w;
					sum += w;
				}
				double isum = 1 / sum;
				for( int n = addr - wlenk; n < addr; ++n ){
					weights[ n ] *= isum;
				}
				kernels[ i ] = k;
			}
		}
	}

	public static double Weight( double x ){
		if( x < -1.5 || x > 1.5 ){
			return 0;
		}
		if( x < -0.5 ){
			double v = x + 1.5;
			return 0.5 * v * v;
		}else if( x > 0.5 ){
			double v = x - 1.5;
			return 0.5 * v * v;
		}else{
			return 0.75 - x * x;
		}
	}

	/// <summary>
	/// Same two passes as the float overload, using the double tables.
	/// </summary>
	public static Beldero.Utils.Pixmap<T> ResampleConservative<T>( Beldero.Utils.Pixmap<T> pm, Accumulator<T,double> acc, double xf, double yf, ref Beldero.Utils.Pixmap<T> pm1, ref Beldero.Utils.Pixmap<T> pm2 ){
		int hi = pm.h;
		int wo = (int)Math.Round( xf * pm.w );
		int ho = (int)Math.Round( yf * pm.h );
		int lena = wo * hi;
		int lenb = wo * ho;
		int l1 = pm1 != null ? pm1.pixels.Length : 0;
		int l2 = pm2 != null ? pm2.pixels.Length : 0;
		acc.Finish();
		Beldero.Utils.Pixmap<T> a, b;
		if( xf != 1 ){
			a = ConservativeChoice( lena, ref pm1, ref l1, ref pm2, ref l2 );
			a.w = wo;
			a.h = hi;
			var src = pm;
			var dest = a;
			int srcXMax = src.w - 1;
			double rcpf = 1 / xf;
			double off = ( rcpf - 1 ) * 0.5;
			int outerLength = dest.w;
			CalcKernels( rcpf, off, outerLength );
			var kernels = addressorsD;
			var weights = weightsD;
			var srcArr = src.pixels;
			int srcw = src.w;
			var destArr = dest.pixels;
			int destw = dest.w;
			for( int y = 0, yM = src.h; y < yM; ++y ){
				int kaddr = 0;
				for( int i = 0; i < outerLength; ++i ){
					var kernel = kernels[ i ];
					for( int n = kernel.Min; n <= kernel.Max; ++n ){
						int l = n < 0 ? 0 : n > srcXMax ? srcXMax : n;
						acc.Add( srcArr[ l + y * srcw ], weights[ kaddr ++ ] );
					}
					destArr[ i + y * destw ] = acc.Finish();
				}
			}
		}else{
			a = pm;
		}
		if( yf != 1 ){
			b = ConservativeChoice( lenb, ref pm1, ref l1, ref pm2, ref l2 );
			b.w = wo;
			b.h = ho;
			var src = a;
			var dest = b;
			int srcYMax = src.h - 1;
			double rcpf = 1 / yf;
			double off = ( rcpf - 1 ) * 0.5;
			int outerLength = dest.h;
			CalcKernels( rcpf, off, outerLength );
			var kernels = addressorsD;
			var weights = weightsD;
			var srcArr = src.pixels;
			int srcw = src.w;
			var destArr = dest.pixels;
			int destw = dest.w;
			for( int x = 0, x0 = src.w; x < x0; ++x ){
				int kaddr = 0;
				for( int i = 0; i < outerLength; ++i ){
					var kernel = kernels[ i ];
					for( int n = kernel.Min; n <= kernel.Max; ++n ){
						int l = n < 0 ? 0 : n > srcYMax ? srcYMax : n;
						acc.Add( srcArr[ x + l * srcw ], weights[ kaddr ++ ] );
					}
					destArr[ x + i * destw ] = acc.Finish();
				}
			}
		}else if( xf == 1 ){
			b = ConservativeChoice( lenb, ref pm1, ref l1, ref pm2, ref l2 );
			b.w = wo;
			b.h = ho;
			Array.Copy( a.pixels, b.pixels, a.count );
		}else{
			b = a;
		}
		return b;
	}

	public static Beldero.Utils.Pixmap<UnityEngine.Color32> ResampleConservative( Beldero.Utils.Pixmap<UnityEngine.Color32> pm, float xf, float yf, ref Beldero.Utils.Pixmap<UnityEngine.Color32> pm1, ref Beldero.Utils.Pixmap<UnityEngine.Color32> pm2 ){
		int hi = pm.h;
		int wo = (int)Math.Round( xf * pm.w );
		int ho = (int)Math.Round( yf * pm.h );
		int lena = wo * hi;
		int lenb = wo * ho;
		int l1 = pm1 != null ? pm1.pixels.Length : 0;
		int l2 = pm2 != null ? pm2.pixels.Length : 0;
		Beldero.Utils.Pixmap<UnityEngine.Color32> a, b;
		if( xf != 1 ){
			a = ConservativeChoice( lena, ref pm1, ref l1, ref pm2, ref l2 );
			a.w = wo;
			a.h = hi;
			var src = pm;
			var dest = a;
			int srcXMax = src.w - 1;
			float rcpf = 1 / xf;
			float off = ( rcpf - 1 ) * 0.5f;
			int outerLength = dest.w;
			CalcKernels( rcpf, off, outerLength );
			var kernels = addressorsF;
			var weights = weightsF;
			var srcArr = src.pixels;
			int srcw = src.w;
			var destArr = dest.pixels;
			int destw = dest.w;
			for( int y = 0, yM = src.h; y < yM; ++y ){
				int kaddr = 0;
				for( int i = 0; i < outerLength; ++i ){
					var kernel = kernels[ i ];
					float r = 0, g = 0, bb = 0, aa = 0;
					for( int n = kernel.Min; n <= kernel.Max; ++n ){
						int l = n < 0 ? 0 : n > srcXMax ? srcXMax : n;
						var t = srcArr[ l + y * srcw ];
						var w = weights[ kaddr ++ ];
						r += w * t.r;
						g += w * t.g;
						bb += w * t.b;
						aa += w * t.a;
					}
					// Weights are non-negative and sum to one, so each channel sum stays within
					// the taps' range up to float rounding. Adding 0.5 before the byte cast rounds
					// to nearest.
					destArr[ i + y * destw ] = new UnityEngine.Color32( (byte)( r + 0.5f ), (byte)( g + 0.5f ), (byte)( bb + 0.5f ), (byte)( aa + 0.5f ) );
				}
			}
		}else{
			a = pm;
		}
		if( yf != 1 ){
			b = ConservativeChoice( lenb, ref pm1, ref l1, ref pm2, ref l2 );
			b.w = wo;
			b.h = ho;
			var src = a;
			var dest = b;
			int srcYMax = src.h - 1;
			float rcpf = 1 / yf;
			float off = ( rcpf - 1 ) * 0.5f;
			int outerLength = dest.h;
			CalcKernels( rcpf, off, outerLength );
			var kernels = addressorsF;
			var weights = weightsF;
			var srcArr = src.pixels;
			int srcw = src.w;
			var destArr = dest.pixels;
			int destw = dest.w;
			for( int x = 0, x0 = src.w; x < x0; ++x ){
				int kaddr = 0;
				for( int i = 0; i < outerLength; ++i ){
					var kernel = kernels[ i ];
					float r = 0, g = 0, bb = 0, aa = 0;
					for( int n = kernel.Min; n <= kernel.Max; ++n ){
						int l = n < 0 ? 0 : n > srcYMax ? srcYMax : n;
						var t = srcArr[ x + l * srcw ];
						var w = weights[ kaddr ++ ];
						r += w * t.r;
						g += w * t.g;
						bb += w * t.b;
						aa += w * t.a;
					}
					destArr[ x + i * destw ] = new UnityEngine.Color32( (byte)( r + 0.5f ), (byte)( g + 0.5f ), (byte)( bb + 0.5f ), (byte)( aa + 0.5f ) );
				}
			}
		}else if( xf == 1 ){
			b = ConservativeChoice( lenb, ref pm1, ref l1, ref pm2, ref l2 );
			b.w = wo;
			b.h = ho;
			Array.Copy( a.pixels, b.pixels, a.count );
		}else{
			b = a;
		}
		return b;
	}

	/// <summary>
	/// Returns a scratch pixmap holding at least len elements and marks it taken with length -1,
	/// which no len can fit. When both fit, pm2 is chosen only if it is longer than len and shorter
	/// than pm1. When neither fits, the untaken one, or else the shorter one (pm2 on a tie), gets a
	/// new array of exactly len. Its old contents are not kept.
	/// </summary>
	private static Beldero.Utils.Pixmap<T> ConservativeChoice<T>( int len, ref Beldero.Utils.Pixmap<T> pm1, ref int len1, ref Beldero.Utils.Pixmap<T> pm2, ref int len2 ){
		if( len <= len1 ){
			if( len >= len2 || len1 <= len2 ){
				len1 = -1;
				return pm1;
			}else{
				len2 = -1;
				return pm2;
			}
		}else if( len <= len2 ){
			len2 = -1;
			return pm2;
		}else if( len2 < 0 ){
			if( pm1 == null ){
				pm1 = new Beldero.Utils.Pixmap<T>();
			}
			pm1.pixels = new T[ len ];
			len1 = -1;
			return pm1;
		}else if( len1 < 0 ){
			if( pm2 == null ){
				pm2 = new Beldero.Utils.Pixmap<T>();
			}
			pm2.pixels = new T[ len ];
			len2 = -1;
			return pm2;
		}else if( len1 < len2 ){
			if( pm1 == null ){
				pm1 = new Beldero.Utils.Pixmap<T>();
			}
			pm1.pixels = new T[ len ];
			len1 = -1;
			return pm1;
		}else{
			if( pm2 == null ){
				pm2 = new Beldero.Utils.Pixmap<T>();
			}
			pm2.pixels = new T[ len ];
			len2 = -1;
			return pm2;
		}
	}
}
