// The host: plays Unity's part for the app (see ../shared/DESIGN.md, "The start"): it loads
// scene 0, runs frames and feeds touches and keys from its commands.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		string script = null, data = "data", language = "English";
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--language") language = args[++i];
			else script = args[i];
		}
		Start(data, (SystemLanguage)Enum.Parse(typeof(SystemLanguage), language, true));
		using (TextReader input = script != null ? new StreamReader(script) : Console.In) {
			string line;
			while ((line = input.ReadLine()) != null) {
				if (!Run(line))
					break;
			}
		}
		Host.Quit();
		return 0;
	}

	/// <summary>Starts the app in scene 0, as a device does.</summary>
	public static void Start(string data, SystemLanguage language)
	{
		Host.Reset();
		Messenger.eventTable.Clear();
		Directory.CreateDirectory(data);
		Application.persistentDataPath = Path.GetFullPath(data);
		Application.systemLanguage = language;
		Scenes.Register();
		SceneManager.LoadScene(0);
		Host.Frame();
	}

	/// <summary>Runs the frames of that time at a device's pace, 60 to a second of real time, so the app's worker threads get their time.</summary>
	static void Wait(float seconds)
	{
		var clock = Stopwatch.StartNew();
		int frames = Mathf.RoundToInt(seconds * 60f);
		for (int i = 1; i <= frames; i++) {
			Host.Frame();
			long ahead = i * 1000L / 60 - clock.ElapsedMilliseconds;
			if (ahead > 0)
				Thread.Sleep((int)ahead);
		}
	}

	/// <summary>Runs one command; false on quit.</summary>
	public static bool Run(string line)
	{
		var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
			return true;
		string rest = words.Length > 1 ? words[1] : "";
		float[] n = Array.ConvertAll(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), w => {
			float v;
			return float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
		});
		switch (words[0]) {
		case "frames": Host.Frames((int)n[0]); break;
		case "wait": Wait(n[0]); break;
		case "tap": Host.PointerDown(n[0], n[1]); Host.Frame(); Host.PointerUp(); Host.Frame(); break;
		case "down": Host.PointerDown(n[0], n[1]); Host.Frame(); break;
		case "move": Host.PointerMove(n[0], n[1]); Host.Frame(); break;
		case "up": Host.PointerUp(); Host.Frame(); break;
		case "key": Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); Host.Frame(); break;
		case "scene": SceneManager.LoadScene((int)n[0]); Host.Frame(); break;
		case "pause": Host.Pause(true); break;
		case "resume": Host.Pause(false); Host.Frame(); break;
		case "push": OneSignal.DeliverNotification(rest); Host.Frame(); break;
		case "dump":
			if (rest.Length > 0) File.WriteAllText(rest, Host.Dump());
			else Console.Write(Host.Dump());
			break;
		case "quit": return false;
		default: Console.WriteLine("unknown command: " + words[0]); break;
		}
		return true;
	}
}
