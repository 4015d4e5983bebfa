// Stand-in for the Unity engine (UnityEngine): Time. Every frame lasts 1/60 s of real time, so runs repeat exactly.
namespace UnityEngine
{
	public static partial class Time
	{
		internal const float FrameSeconds = 1f / 60f;

		internal static double s_Time;            // game time (scaled)
		internal static double s_UnscaledTime;
		internal static double s_FixedTime;
		internal static double s_LevelLoadTime;
		static float s_DeltaTime;
		static int s_FrameCount;
		static bool s_InFixedStep;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;

		/// <summary>1/60 scaled by timeScale (fixedDeltaTime inside FixedUpdate).</summary>
		public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return FrameSeconds; } }
		public static float smoothDeltaTime { get { return s_DeltaTime; } }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
		public static float unscaledTime { get { return (float)s_UnscaledTime; } }

		/// <summary>Real time as the frames count it (unscaled game time), so runs repeat exactly.</summary>
		public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }

		public static int frameCount { get { return s_FrameCount; } }
		public static int renderedFrameCount { get { return s_FrameCount; } }

		public static float fixedDeltaTime {
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		public static float timeScale {
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void BeginFrame()
		{
			s_FrameCount++;
			s_DeltaTime = FrameSeconds * s_TimeScale;
			s_Time += s_DeltaTime;
			s_UnscaledTime += FrameSeconds;
		}

		// true while another fixed step fits in the time of this frame
		internal static bool NextFixedStep()
		{
			if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-9) {
				s_InFixedStep = false;
				return false;
			}
			s_FixedTime += s_FixedDeltaTime;
			s_InFixedStep = true;
			return true;
		}

		internal static void EndFixedSteps() { s_InFixedStep = false; }

		internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

		internal static void Reset()
		{
			s_Time = s_UnscaledTime = s_FixedTime = s_LevelLoadTime = 0;
			s_DeltaTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
		}
	}
}
