// Stand-in for the Unity engine (UnityEngine): Screen (size and dpi, set by the host) and SleepTimeout.
namespace UnityEngine
{
	public static partial class Screen
	{
		internal const int DefaultWidth = 1280, DefaultHeight = 720;
		internal const float DefaultDpi = 160f;

		/// <summary>Pixels; the host may set it (default 1280).</summary>
		public static int width { get; set; } = DefaultWidth;

		/// <summary>Pixels; the host may set it (default 720).</summary>
		public static int height { get; set; } = DefaultHeight;

		/// <summary>The host may set it (default 160).</summary>
		public static float dpi { get; set; } = DefaultDpi;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		internal static void Reset()
		{
			width = DefaultWidth;
			height = DefaultHeight;
			dpi = DefaultDpi;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
