// Stand-in for the Unity engine (UnityEngine): Random, seedable random numbers (System.Random inside)
using System;

namespace UnityEngine
{
	public static class Random
	{
		// fixed start seed so that runs repeat; InitState / seed change it
		static int s_Seed = 0;
		static System.Random s_Rng = new System.Random(0);

		public static void InitState(int seed)
		{
			s_Seed = seed;
			s_Rng = new System.Random(seed);
		}

		[Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
		public static int seed {
			get { return s_Seed; }
			set { InitState(value); }
		}

		// [0, 1], both ends included
		public static float value { get { return s_Rng.Next(0, 16777217) / 16777216f; } }

		// float: [min, max] inclusive
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// int: [min, max) exclusive; max < min gives (max, min]
		public static int Range(int min, int max)
		{
			if (max > min) return min + (int)(s_Rng.NextDouble() * ((long)max - min));
			if (max < min) return min - (int)(s_Rng.NextDouble() * ((long)min - max));
			return min;
		}

		public static Vector2 insideUnitCircle {
			get {
				float angle = value * Mathf.PI * 2f;
				float r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
			}
		}
		public static Vector3 onUnitSphere {
			get {
				float z = Range(-1f, 1f);
				float angle = value * Mathf.PI * 2f;
				float r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
				return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
			}
		}
		public static Vector3 insideUnitSphere {
			get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
		}
		public static Quaternion rotation {
			get {
				float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}
		public static Quaternion rotationUniform { get { return rotation; } }

		public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }
		public static Color ColorHSV(float hueMin, float hueMax) { return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f); }
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
		{
			return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
		}
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
		{
			return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
		}
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
		{
			float h = Mathf.Lerp(hueMin, hueMax, value);
			float s = Mathf.Lerp(saturationMin, saturationMax, value);
			float v = Mathf.Lerp(valueMin, valueMax, value);
			Color result = Color.HSVToRGB(h, s, v, true);
			result.a = Mathf.Lerp(alphaMin, alphaMax, value);
			return result;
		}
	}
}
