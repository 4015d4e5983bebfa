/*
 * Runs scripts in the scenario interpreter by building ScenarioEntry trees in code and attaching
 * them to the root of a new ScenarioPlayer. E builds one entry from a line, an optional object and
 * nested entries. The player then runs them over the following frames. Start resets the
 * interpreter's statics, audio, macros, draw stage and time scale, which Host.Reset leaves in
 * place. Printed captures console output while frames or a command run, and Var and GetObjVar read
 * global variables afterwards. Tests check the printed text, the variables, scene objects and that
 * Host.Exceptions stays empty.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Scenarios held by a ScenarioPlayer, as a Unity scene holds them, run by the interpreter.</summary>
public class ScenarioTests
{
	/// <summary>
	/// The send command targets this class. Hello is private yet is still reached by the command,
	/// by name.
	/// </summary>
	public class Receiver : MonoBehaviour
	{
		public string got;
		void Hello(string v) { got = v; }
	}

	/// <summary>The app started (scene 0 loads the gallery), then a bare scene with the main camera; the
	/// interpreter's statics (which Host.Reset keeps) cleared.</summary>
	static void Start()
	{
		StartupTests.StartInBareScene();
		ScenarioPlayer.global_vars.Clear();
		ScenarioPlayer.global_obj_vars.Clear();
		ScenarioPlayer.SyncTimeSound = null;
		ScenarioPlayer.SyncTimeRealtime = false;
		AudioListener.pause = false;
		AudioListener.volume = 1;
		ScenarioStages.Stage_Macro.macros.Clear();
		ScenarioStages.Stage_Draw.OnLevelWasLoaded();
		Time.timeScale = 1;
	}

	static ScenarioEntry E(string line, Object obj = null, params ScenarioEntry[] nested)
	{
		var entry = new ScenarioEntry { val_data = line, obj_data = obj };
		entry.subentries.AddRange(nested);
		return entry;
	}

	static ScenarioPlayer Play(params ScenarioEntry[] lines)
	{
		// Entries are added before any frame runs, so the player sees the whole script from its
		// first frame.
		var player = new GameObject("scenario").AddComponent<ScenarioPlayer>();
		player.root.subentries.AddRange(lines);
		return player;
	}

	/// <summary>Runs n frames (or the example's command); what `print` wrote.</summary>
	static string Printed(int n) { return Printed(() => Host.Frames(n)); }

	static string Printed(string command) { return Printed(() => Program.Run(command)); }

	static string Printed(Action run)
	{
		var output = new StringWriter();
		var stdout = Console.Out;
		// Output is swapped for the whole run and restored in finally even if run throws. Carriage
		// returns are stripped so expected texts use \n only.
		Console.SetOut(output);
		try {
			run();
		} finally {
			Console.SetOut(stdout);
		}
		return output.ToString().Replace("\r", "");
	}

	/// <summary>
	/// An unset or local-only variable reads as the default "".
	/// </summary>
	static string Var(string name) { return ScenarioPlayer.GetVar(name, "", true); }

	static GameObject Quad(string name, Vector3 pos, float size)
	{
		var go = new GameObject(name);
		go.transform.position = pos;
		go.transform.localScale = new Vector3(size, size, 1f);
		// The scale turns the shared quad mesh into a size-by-size square that renderers and
		// colliders can work on.
		go.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("UI/Meshes/quad");
		go.AddComponent<MeshRenderer>();
		return go;
	}

	[Fact]
	public void FlowLoopsBranchesKeepsVariablesAndRunsThreads()
	{
		Start();
		// [sum] evaluates with precedence to 9, ":==" keeps the text "1 + 2", and "2:4" draws from
		// 2..4. The "$" makes [l] local, so it is "" globally. In the nested loop, "(a comment)"
		// is dropped from the printed text, and ">" leaves the loop once n reaches 3. The bg
		// thread runs beside the main flow, which is why two threads are counted.
		var player = Play(
			E("[n] := 0"),
			E("[sum] := 1 + 2 * 3"),
			E("[text] :==1 + 2"),
			E("[dice] := 2:4"),
			E("[l]$ := local"),
			E("nested 5", null,
				E("[n] := [n] + 1"),
				E("if [n] >= 3", null, E("print reached [n] (a comment) [l] >"))),
			E("nested 1 thread=bg", null, E("wait 0.5"), E("[bg] := 1")),
			E("print after [n]"),
			E("wait 0.25"),
			E("print waited"));
		Assert.Equal("reached 3 local\nafter 3\n", Printed(3));
		Assert.Equal("9", Var("sum"));
		Assert.Equal("1 + 2", Var("text"));
		Assert.InRange(ScenarioPlayer.GetIntVar("dice", 0, true), 2, 4);
		Assert.Equal("", Var("l"));
		Assert.Equal(2, player.threads.Count);
		// The first 10 frames are still inside "wait 0.25", and the next 10 finish it.
		Assert.Equal("", Printed(10));
		Assert.Equal("waited\n", Printed(10));
		Assert.Equal("", Var("bg"));
		Host.Frames(20);
		Assert.Equal("1", Var("bg"));
		Assert.Empty(player.threads);
	}

	[Fact]
	public void IfComparesTextOrNumbers()
	{
		Start();
		// The expected "011111101001" reads as follows. "==" compares text, so "2" and "2.0"
		// differ, while "=" compares numbers and they match. The bare 1 is true and 0 is false.
		// The unknown operator "?" is false. The unset [u] counts as 0.
		string[] tests = { "2 == 2.0", "a != b", "2 = 2.0", "1 <> 2", "1 < 2", "2 <= 2", "3 > 2", "2 >= 3", "1", "0", "1 ? 1", "[u] = 0" };
		var lines = new ScenarioEntry[tests.Length];
		for (int i = 0; i < tests.Length; i++)
			lines[i] = E("if " + tests[i], null, E("[r" + i + "] := 1"));
		Play(lines);
		Host.Frame();
		string passed = "";
		for (int i = 0; i < tests.Length; i++)
			passed += Var("r" + i) == "1" ? "1" : "0";
		Assert.Equal("011111101001", passed);
	}

	[Fact]
	public void EndingsContinueBreakReturnAndLoopCounts()
	{
		Start();
		// Together the two counted loops run their bodies three times. In the endless loop, "<"
		// skips the rest of round 2. At i = 5, ">" from two ifs deep leaves the loop, so rounds
		// counts i = 1, 3 and 4. "^" then returns, so "print never" does not run.
		Play(
			E("[count] := 0"),
			E("nested 0", null, E("[count] := [count] + 1")),
			E("nested 2", null, E("[count] := [count] + 1")),
			E("[i] := 0"),
			E("[rounds] := 0"),
			E("nested -1", null,
				E("[i] := [i] + 1"),
				E("if [i] > 4", null, E("if 1", null, E("print stop >"))),
				E("if [i] = 2", null, E("print skip <")),
				E("[rounds] := [rounds] + 1")),
			E("print done [count] [i] [rounds] ^"),
			E("print never"));
		Assert.Equal("skip\nstop\ndone 3 5 3\n", Printed(10));
	}

	[Fact]
	public void GotoJumpsToItsLabelForwardOrLoopingBack()
	{
		Start();
		// "goto skip" jumps to the line whose first word is skip. The case1 line is passed over.
		// "goto again loop" jumps back until [k] reaches 3.
		Play(
			E("goto skip"),
			E("print never"),
			E("skip print jumped"),
			E("goto case2:2"),
			E("case1 print one"),
			E("case2 print two"),
			E("[k] := 0"),
			E("again"),
			E("[k] := [k] + 1"),
			E("if [k] < 3", null, E("goto again loop")),
			E("print k [k]"));
		Assert.Equal("jumped\ntwo\nk 3\n", Printed(10));
	}

	[Fact]
	public void MacrosTakeArgumentsAndUnknownOrQuotedLinesAreSkipped()
	{
		Start();
		bool ended = false;
		Messenger.AddListener(ScenarioStages.Stage_End.EventName, () => ended = true);
		// [who] and [end] take the defaults world and !, or the words given in order. The unknown
		// command and the quoted print produce nothing. "end" raises the end event, but the lines
		// after it still run.
		Play(
			E("macro greet [who]=world [end]=!", null, E("print hello [who][end]")),
			E("greet"),
			E("greet Bob ?"),
			E("frobnicate 1 2"),
			E("print \"quoted\""),
			E("end"),
			E("print still"));
		Assert.Equal("hello world!\nhello Bob?\nstill\n", Printed(2));
		Assert.True(ended);
	}

	[Fact]
	public void StagesGoOnPastAssetEntriesRepeatedMacroLinesAndNoCamera()
	{
		Start();
		var b = new GameObject("b");
		// A line that carries an asset, nested empty entries, and repeated object lines under a
		// macro call must not stop the flow.
		Play(
			E("setactive 0", AudioClip.Create("beep", 44100, 1, 44100, false), E("", b)),
			E("macro m", null, E("print in m")),
			E("m", null, E(""), E(""), E("{o}", b), E("{o}", b)),
			E("print after"));
		Assert.Equal("in m\nafter\n", Printed(2));
		Assert.False(b.activeSelf);
		// Without a main camera, soundfade must still finish and the flow go on.
		Object.Destroy(Camera.main.gameObject);
		Host.Frame();
		Play(E("soundfade beep 0"), E("print faded"));
		Assert.Equal("faded\n", Printed(2));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void ObjectCommandsShowMoveCloneFilterAndMessage()
	{
		Start();
		var a = Quad("a", Vector3.zero, 10f);
		var collider = a.AddComponent<BoxCollider>();
		var hidden = Quad("hidden", Vector3.zero, 10f);
		hidden.GetComponent<MeshRenderer>().enabled = false;
		var recv = new GameObject("recv").AddComponent<Receiver>();
		GameObject b = new GameObject("b"), c = new GameObject("c"), box = new GameObject("box"), d = new GameObject("d");
		var template = new GameObject("template");
		template.AddComponent<Receiver>();
		var slot = new GameObject("slot");
		slot.transform.SetParent(box.transform);
		slot.transform.localPosition = new Vector3(1f, 2f, 0f);
		var group = new GameObject("group").AddComponent<GameObjectGroup>();
		GameObject x1 = new GameObject("x1"), x2 = new GameObject("x2");
		x1.transform.SetParent(group.transform);
		x2.transform.SetParent(group.transform);
		string heard = null;
		Messenger.AddListener<string, string>("ev", (p, q) => heard = p + q);
		var player = Play(
			E("hide", a),
			E("show", hidden),
			E("send Hello hi", recv.gameObject),
			E("broadcast ev 1 2"),
			E("setactive 0", b),
			E("destroy", c),
			E("parent", box, E("", d)),
			E("getparent p", d),
			E("print at", d),
			E("getscenario me"),
			E("send Hello me {me}"),
			E("clone PN", template, E("{copy} :=", slot)),
			E("filter name=x1", group.gameObject),
			E("setactive 0", group.gameObject),
			E("components_add Looker SoundFader", d),
			E("components_disable Looker", d),
			E("components_remove SoundFader", d));
		// The Receiver is added after Play but before the first frame, so "send Hello me {me}"
		// reaches it through the scenario's own object.
		var own = player.gameObject.AddComponent<Receiver>();
		// "print at" with d prints its path, box/d, because the parent command has already moved d
		// under box.
		Assert.Equal("at box/d\n", Printed(1));
		Assert.False(a.GetComponent<MeshRenderer>().enabled || collider.enabled);
		Assert.True(hidden.GetComponent<MeshRenderer>().enabled);
		Assert.Equal("hi", recv.got);
		Assert.Equal("me", own.got);
		Assert.Equal("12", heard);
		Assert.False(b.activeSelf);
		// The clone replaces slot: the copy takes slot's name, parent and local position and
		// template's components, and slot itself is destroyed.
		Assert.True(c == null && slot == null);
		Assert.Same(box.transform, d.transform.parent);
		Assert.Same(box, ScenarioPlayer.GetObjVar("p", null, true));
		var copy = (GameObject)ScenarioPlayer.GetObjVar("copy", null, true);
		Assert.Equal("slot", copy.name);
		Assert.Same(box.transform, copy.transform.parent);
		Assert.Equal(new Vector3(1f, 2f, 0f), copy.transform.localPosition);
		Assert.NotNull(copy.GetComponent<Receiver>());
		// The filter keeps only x1, so setactive on the group deactivates x1 alone and leaves the
		// group and x2 active.
		Assert.False(x1.activeSelf);
		Assert.True(x2.activeSelf && group.gameObject.activeSelf);
		Assert.False(d.GetComponent<Looker>().enabled);
		Assert.Null(d.GetComponent<SoundFader>());
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void AnimationsTimeAndSoundFollowTheirCommands()
	{
		Start();
		var holder = new GameObject("holder");
		var model = new GameObject("model");
		model.transform.SetParent(holder.transform);
		model.transform.localPosition = new Vector3(5f, 0f, 0f);
		var anim = model.AddComponent<Animation>();
		anim.AddClip(Clip("jump", 1f), "jump");
		anim.AddClip(Clip("spin", 2f), "spin");
		// The asserts show what each command does. anim0 moves holder to the model's place and
		// zeroes the model's offset, and the next line waits until later frames. animdev plays
		// spin with loop wrap mode. sound creates an Audio:beep source under the main camera with
		// the 0.5 volume. syncto makes that source the sync sound. A negative soundfade lowers the
		// volume, then stops the sound and puts the volume back.
		Play(
			E("animspeed 2"),
			E("anim0 jump", model),
			E("[jumped] := 1"),
			E("animdev spin loop", model),
			E("timescale 0.5"),
			E("fixedstep 0.01"),
			E("soundvolume 0.5"),
			E("sound beep loop", AudioClip.Create("beep", 441000, 1, 44100, false)),
			E("syncto sound=beep"),
			E("soundfade beep -0.5"));
		Host.Frames(10);
		Assert.True(anim.IsPlaying("jump"));
		Assert.Equal(new Vector3(5f, 0f, 0f), holder.transform.position);
		Assert.Equal(Vector3.zero, model.transform.localPosition);
		Assert.Equal("", Var("jumped"));
		Host.Frames(25);
		Assert.Equal("1", Var("jumped"));
		Assert.True(anim.IsPlaying("spin"));
		Assert.Equal(WrapMode.Loop, anim["spin"].wrapMode);
		Assert.Equal(0.5f, Time.timeScale);
		Assert.Equal(0.01f, Time.fixedDeltaTime);
		var sound = Camera.main.transform.Find("Audio:beep").GetComponent<AudioSource>();
		Assert.Same(sound, ScenarioPlayer.SyncTimeSound);
		Assert.True(sound.isPlaying && sound.loop);
		Assert.True(sound.volume < 0.5f);
		Host.Frames(60);
		Assert.False(sound.isPlaying);
		Assert.Equal(0.5f, sound.volume);
	}

	static AnimationClip Clip(string name, float length)
	{
		var clip = new AnimationClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	[Fact]
	public void TouchIsAnsweredByATapOnItsObjectAndButtonsArePressed()
	{
		Start();
		var a = Quad("a", Vector3.zero, 100f);
		var b = Quad("b", new Vector3(300f, 0f, 0f), 100f);
		var gui = new GameObject("GUI").AddComponent<SpriteGUIController>();
		gui.gameObject.AddComponent<MouseEmulator>();
		var widget = Quad("widget", new Vector3(-300f, 0f, 0f), 100f);
		widget.transform.SetParent(gui.transform);
		widget.AddComponent<SpriteGUIWidget>();
		var wobble = widget.AddComponent<WidgetWobbleReaction>();
		var player = Play(
			E("nested -1", null,
				E("touch", null, E("var=hitA", a), E("var=hitB", b)),
				E("if [hitB] = 1", null, E("print B")),
				E("if [hitA] = 1", null, E("print A >"))),
			E("pressbtn", widget));
		// The touch line waits for a tap on a or b and sets hitA or hitB; pressbtn runs only after
		// the loop breaks.
		Host.Frames(20);
		// The tap on b prints B and the loop goes on waiting, so the widget does not react yet.
		Assert.Equal("B\n", Printed("tap 921 360"));
		Assert.False(wobble.IsReacting);
		// The tap on a prints A, and ">" leaves the loop; pressbtn then runs, and the wobble
		// starts after one more frame.
		Assert.Equal("A\n", Printed("tap 640 360"));
		Host.Frame();
		Assert.True(wobble.IsReacting);
		Assert.Empty(player.threads);
		Play(E("setmousebtn 0 1"));
		Host.Frame();
		Assert.True(MouseEmulator.Instance.GetButton(0));
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>Scribbles over the screen square of half size r around (x, y), row by row.</summary>
	static void Scribble(float x, float y, float r)
	{
		Host.PointerDown(x - r, y - r);
		Host.Frame();
		// The rows are r/16 apart, sweeping left and right alternately from y - r to y + r, with a
		// frame after each move.
		for (float v = -r; v <= r; v += r / 16f) {
			Host.PointerMove(x - r, y + v);
			Host.Frame();
			Host.PointerMove(x + r, y + v);
			Host.Frame();
		}
		Host.PointerUp();
		Host.Frame();
	}

	/// <summary>Runs frames until done, 10 s at most (the completeness of a drawing comes from a pool thread).</summary>
	static void Until(Func<bool> done)
	{
		for (var watch = System.Diagnostics.Stopwatch.StartNew(); watch.ElapsedMilliseconds < 10000 && !done();) {
			Host.Frame();
			System.Threading.Thread.Sleep(2);
		}
	}

	[Fact]
	public void DrawColoursEachZoneInTurnAndEnddrawKeepsTheProgress()
	{
		Start();
		bool measured = ContourAnalyzisSettings.PerformanceMeasured;
		// One resolution is used so the scribbles below cover the zones the same way on any
		// machine.
		ContourAnalyzisSettings.PerformanceMeasured = false; // the settings' resolution, not the device's
		Program.Run("scene 2");
		var game = GameObject.Find("MainSceneObject").transform.Find("0_0");
		var zoneA = game.Find("model/zone_disc").GetComponent<ContourDrawable>();
		var zoneB = game.Find("model/zone_square").GetComponent<ContourDrawable>();
		var cas = ContourAnalyzisSettings.Instance;
		// The first draw sets marker scale 4 and the green colour for zone A, and the bare draw on
		// zone B gives scale 1. enddraw 2 then stores 2 under "[endpers]" and sets [enddraw] to 1.
		var player = Play(E("draw 4 R=0 G=1 B=0 A=1", zoneA.gameObject), E("draw", zoneB.gameObject), E("enddraw 2"), E("print done"));
		// The player is kept inactive so that MiniGameRunner.Run starts the scenario with the
		// game.
		player.gameObject.SetActive(false);
		Object.FindObjectOfType<MiniGameRunner>().Run(game.gameObject, player.gameObject, 0f, 0f);
		Until(() => zoneA.FadeAlpha == 1f);
		Assert.True(zoneA.DrawingEnabled);
		Assert.False(zoneB.DrawingEnabled);
		Assert.Equal(4f, cas.MarkerScale);
		Assert.Equal(new Color32(0, 255, 0, 255), cas.MarkerColor);
		// Zone A is the first zone, so there is no next zone until it is complete; once it is,
		// Prev becomes possible.
		Assert.False(ScenarioStages.Stage_Draw.NextIsPossible);
		Scribble(509f, 379f, 100f);
		Until(() => zoneB.FadeAlpha == 1f);
		Assert.True(zoneA.IsComplete);
		Assert.False(zoneA.DrawingEnabled);
		Assert.True(zoneB.DrawingEnabled);
		Assert.Equal(1f, cas.MarkerScale);
		Assert.True(ScenarioStages.Stage_Draw.PrevIsPossible);
		Assert.Equal(0, PlayerPrefs.GetInt("[endpers]"));
		Scribble(771f, 379f, 100f);
		Assert.Equal("done\n", Printed(() => Until(() => player.threads.Count == 0)));
		Assert.True(zoneB.IsComplete);
		Assert.Equal(2, PlayerPrefs.GetInt("[endpers]"));
		Assert.Equal("1", Var("enddraw"));
		Assert.Empty(Host.Exceptions);
		ContourAnalyzisSettings.PerformanceMeasured = measured;
	}

	[Fact]
	public void SceneFaderFadesOutToItsLevelAndInAgainDisposingTheDrawables()
	{
		Start();
		var fader = new GameObject("fader").AddComponent<SceneFader>();
		fader.direction = 1;
		fader.levelID = 2;
		// After 5 frames the fade-out is still running; by 15 frames scene 2 has loaded.
		Host.Frames(5);
		Assert.Null(GameObject.Find("MainSceneObject"));
		Host.Frames(10);
		var model = GameObject.Find("MainSceneObject").transform.Find("0_0/model");
		var zone = model.GetComponentInChildren<ContourDrawable>(true);
		// Detaching the model and keeping it across loads shows below that its drawable is
		// destroyed even though the model survives.
		model.SetParent(null);
		Object.DontDestroyOnLoad(model.gameObject);
		fader = new GameObject("fader").AddComponent<SceneFader>();
		Host.Frame();
		// A fader created with no settings fades in, so its direction is -1, then it returns to 0.
		Assert.Equal(-1, fader.direction);
		Host.Frames(15);
		Assert.Equal(0, fader.direction);
		fader.LoadScene(1);
		Host.Frames(15);
		Assert.Null(GameObject.Find("MainSceneObject"));
		Assert.True(model != null && zone == null);
		Assert.Empty(Host.Exceptions);
	}

	// The reload after 30 minutes away reads DateTime.Now, a clock the host can't move: only a resume without it here.
	[Fact]
	public void PauseSilencesAndBlanksTheGameAndResumeBringsItBack()
	{
		Start();
		var camera = Camera.main;
		var listener = camera.gameObject.AddComponent<AudioListener>();
		var music = new GameObject("music").AddComponent<AudioSource>();
		music.clip = AudioClip.Create("music", 441000, 1, 44100, false);
		music.Play();
		new GameObject("restarter").AddComponent<PausedGameRestarter>().sceneToLoad = 2;
		Host.Frame();
		Program.Run("pause");
		// Pause disables the camera, the listener and the music, pauses and mutes the audio
		// listener, and shows a TmpCamera.
		Assert.False(camera.enabled || listener.enabled || music.enabled);
		Assert.True(AudioListener.pause);
		Assert.Equal(0f, AudioListener.volume);
		Assert.NotNull(GameObject.Find("TmpCamera"));
		Program.Run("resume");
		Assert.True(camera.enabled && listener.enabled && music.isPlaying);
		Assert.False(AudioListener.pause);
		Assert.Equal(1f, AudioListener.volume);
		Assert.Null(GameObject.Find("TmpCamera"));
		// A quick resume brings everything back without loading the restarter's scene 2.
		Assert.Null(GameObject.Find("MainSceneObject"));
	}
}
