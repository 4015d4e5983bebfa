// Stand-in for the Unity engine (UnityEngine): Application (platform, language and data path set by the host), RuntimePlatform, SystemLanguage.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hungarian = 18,
		Hugarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42
	}

	public static partial class Application
	{
		/// <summary>The host may set it (default Android).</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

		/// <summary>The host may set it (default English).</summary>
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		static string s_PersistentDataPath;

		/// <summary>Where PlayerPrefs and the app's files live; the host sets it (default ./data).</summary>
		public static string persistentDataPath {
			get { return s_PersistentDataPath ?? Path.GetFullPath("data"); }
			set { s_PersistentDataPath = value; }
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static bool isPlaying { get { return true; } }

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		/// <summary>Prints "OpenURL url".</summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL " + url);
		}

		/// <summary>Prints "Quit"; the host ends the run (Host.QuitRequested).</summary>
		public static void Quit()
		{
			Console.WriteLine("Quit");
			Host.QuitRequested = true;
		}

		// --- scenes (old API) ---

		public static void LoadLevel(int index) { UnityEngine.SceneManagement.SceneManager.LoadScene(index); }

		internal static void Reset()
		{
			platform = RuntimePlatform.Android;
			systemLanguage = SystemLanguage.English;
			s_PersistentDataPath = null;
			targetFrameRate = -1;
			runInBackground = false;
		}
	}
}
