// Stand-in for the Unity engine (UnityEngine): Random, seedable random numbers (System.Random inside)
using System;

namespace UnityEngine
{
	public static class Random
	{
		// fixed start seed so that runs repeat
		static System.Random s_Rng = new System.Random(0);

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

		public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }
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
