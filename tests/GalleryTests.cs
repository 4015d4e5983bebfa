/*
 * Tests the gallery scene and what can be launched from it, by starting the app through
 * StartupTests.Start and feeding text commands to Program.Run: "tap x y", "down", "move", "up",
 * "wait s", "frames n" and "scene n". The gallery is the GameObject "gallery", whose children are
 * boxes. The centred box is the one whose world x lies within 0.5 of zero, and Until polls a
 * condition frame by frame with real sleeps so that worker threads can finish. Tests that change
 * statics (ContourAnalyzisSettings, ScenarioPlayer globals, Billing) restore them in finally
 * blocks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The gallery of scene 2, launching a game, the colouring toolbar and the effects.</summary>
public class GalleryTests
{
	/// <summary>
	/// The product that the purchase test checks through InAppProducts and marks bought through
	/// Billing.
	/// </summary>
	const string Red = "com.melrovik.drawing.mi.red";

	/// <summary>Starts the app (scene 0 loads the gallery) and lets the gallery settle.</summary>
	static string Gallery(string data = null)
	{
		// Passing the data of an earlier start continues that install; the first test relies on
		// this to check the remembered item.
		data = StartupTests.Start(data: data);
		Run("frames 10");
		return data;
	}

	static void Run(params string[] lines)
	{
		foreach (var line in lines)
			Program.Run(line);
	}

	static Transform[] Boxes()
	{
		var gallery = GameObject.Find("gallery").transform;
		// Boxes in hierarchy order, which need not match their on-screen order; the drag test
		// sorts them by x for that reason.
		return Enumerable.Range(0, gallery.childCount).Select(gallery.GetChild).ToArray();
	}

	static Transform Box(string name) { return GameObject.Find("gallery/" + name).transform; }

	/// <summary>
	/// Single throws unless exactly one box is within 0.5 of x = 0; with boxes 640 apart, at most
	/// one can be.
	/// </summary>
	static string Centre() { return Boxes().Single(b => Mathf.Abs(b.position.x) < 0.5f).name; }

	// a finger across the middle of the screen: steps moves of dx pixels, frames apart
	static void Drag(int dx, int steps, int frames)
	{
		// Starts half the drag's length to the left of the centre, so the drag is centred: dx = 10
		// with 20 steps starts at 640 − 100 = 540 and ends at 740.
		int x = 640 - dx * steps / 2;
		Run("down " + x + " 360");
		for (int i = 1; i <= steps; i++)
			Run("move " + (x + dx * i) + " 360", "frames " + (frames - 1));
		// The 1.5 s wait after release lets the gallery finish moving before the tests read which
		// box is centred.
		Run("up", "wait 1.5");
	}

	// frames until done (at most 10 s), with real time for the threads (completeness, PNG encoding)
	static void Until(System.Func<bool> done, string what)
	{
		// 600 rounds of one frame plus 5 ms of sleep; the final assertion reports the text in what
		// if the condition never became true.
		for (int i = 0; i < 600 && !done(); i++) {
			Host.Frame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.True(done(), what);
	}

	static bool Shown(string path) { var go = GameObject.Find(path); return go != null && go.activeInHierarchy; }

	/// <summary>
	/// Twelve boxes each hold one game clone with a "sandBox". A lockItem comes first exactly when
	/// the game's name starts with '1'. The centred box is scaled to 1.2 and its neighbour to 1. A
	/// tap on the left wraps round to "box111", and a restart with the same data stores pack 1 and
	/// box 5 and centres that box again.
	/// </summary>
	[Fact]
	public void TheGalleryHoldsEveryGameAndReturnsToTheLastItemOnTheNextStart()
	{
		var data = Gallery();
		Assert.Equal(12, Boxes().Length);
		foreach (var box in Boxes()) {
			var game = box.Cast<Transform>().Single(t => t.name.EndsWith("(Clone)"));
			Assert.NotNull(game.Find("sandBox"));
			Assert.Equal(game.name[0] == '1', box.GetChild(0).name == "lockItem");
		}
		Assert.Equal("box00", Centre());
		Assert.Equal(1.2f, Box("box00").localScale.x, 3);
		Assert.Equal(1f, Box("box01").localScale.x, 3);

		Run("tap 100 360", "wait 1");
		Assert.Equal("box111", Centre());
		Gallery(data);
		Assert.Equal(1, PlayerPrefs.GetInt("MG_packIdx"));
		Assert.Equal(5, PlayerPrefs.GetInt("MG_boxIdx"));
		Assert.Equal("box111", Centre());
	}

	[Fact]
	public void ADragMovesOneItemAFlingSeveralAroundTheLoop()
	{
		Gallery();
		GameObject active = null;
		int pack = -1;
		Messenger.AddListener<GameObject>("MiniOnActiveItem", g => active = g);
		Messenger.AddListener<int>("MiniOnSelectPack", p => pack = p);
		// A slow drag of 200 pixels to the right moves exactly one item and reports the item and
		// its pack through the listeners.
		Drag(10, 20, 3);
		Assert.Equal("box111", Centre());
		Assert.Equal("1_5(Clone)", active.name);
		Assert.Equal(1, pack);

		// The same 200 pixels to the left in five single-frame moves is a fling. The moved count
		// below traces it: "box111".Substring(4) is "11" and (11 + 1) % 12 = 0, while a centre of
		// "box16" gives 6 + 1 = 7, which passes the check of at least 2.
		Drag(-40, 5, 1);
		var centre = Box(Centre());
		int moved = (int.Parse(centre.name.Substring(4)) + 1) % 12;
		Assert.True(moved >= 2, centre.name);
		// The active item is the centred box's game, which is child 1 when child 0 is a lockItem.
		Assert.Same(active, centre.GetChild(centre.GetChild(0).name == "lockItem" ? 1 : 0).gameObject);
		Assert.Equal(0, pack);
		Assert.Equal(1.2f, centre.localScale.x, 3);
		var xs = Boxes().Select(b => b.position.x).OrderBy(x => x).ToArray();
		// After the fling, the boxes are exactly 640 apart, with boxes on both sides of the
		// centre.
		Assert.All(xs.Skip(1).Select((x, i) => x - xs[i]), d => Assert.Equal(640f, d, 1));
		Assert.True(xs.First() < 0f && xs.Last() > 0f);
	}

	/// <summary>
	/// The tap at (720, 51) hits pack 1's button and reports item 0 (1 × 10 + 0 = 10). The gallery
	/// then centres "box16", hides that button's renderer and scales its child to 1.2, while pack
	/// 0's button reappears at scale 1. Going back to "box05" swaps which button is hidden.
	/// </summary>
	[Fact]
	public void PackButtonsFlyToTheirPackAndFollowTheGallery()
	{
		Gallery();
		var clicks = new List<int>();
		Messenger.AddListener<int, int>("MiniOnClickPack", (p, i) => clicks.Add(p * 10 + i));
		var pack0 = GameObject.Find("mainUIView/pack0").transform;
		var pack1 = GameObject.Find("mainUIView/pack1").transform;
		Assert.False(pack0.GetComponent<Renderer>().enabled);
		Run("tap 720 51", "wait 2");
		Assert.Equal(new[] { 10 }, clicks);
		Assert.Equal("box16", Centre());
		Assert.False(pack1.GetComponent<Renderer>().enabled);
		Assert.Equal(1.2f, pack1.GetChild(0).localScale.x, 3);
		Assert.True(pack0.GetComponent<Renderer>().enabled);
		Assert.Equal(1f, pack0.GetChild(0).localScale.x, 3);

		Run("tap 100 360", "wait 1");
		Assert.Equal("box05", Centre());
		Assert.False(pack0.GetComponent<Renderer>().enabled);
		Assert.True(pack1.GetComponent<Renderer>().enabled);
	}

	/// <summary>
	/// A locked item opens InAppUIViewControl; the two taps leave it with nothing bought, so the
	/// item stays locked. After MarkBought, the same taps close the view and every lock goes away,
	/// and the finally block resets Billing for later tests. With purchases switched off and
	/// GFVController run, the same item opens GetFullVersionViewControl instead.
	/// </summary>
	[Fact]
	public void ALockedItemOpensThePurchaseViewAndOnlyABoughtProductUnlocksIt()
	{
		Gallery();
		var ui = GameObject.Find("UIContainer").transform;
		Run("tap 720 51", "wait 2", "tap 640 360", "wait 1");
		Assert.Equal("InAppUIViewControl", ui.GetChild(0).name);
		Run("tap 452 266", "wait 1", "tap 1165 641", "wait 1");
		Assert.Equal(0, ui.childCount);
		Assert.False(InAppProducts.instance.GetUnlock(Red));
		Assert.Equal("lockItem", Box("box16").GetChild(0).name);

		Run("tap 1100 360", "wait 1");
		Assert.Equal("box17", Centre());
		try {
			Billing.MarkBought(Red);
			Run("tap 640 360", "wait 1", "tap 452 266", "wait 1");
			Assert.Equal(0, ui.childCount);
			Assert.True(Boxes().All(b => b.GetChild(0).name != "lockItem"));
		} finally {
			Billing.Reset();
		}

		Gallery();
		AppSettings.instance.IAP.enabled = false; // as AppState starts the app with purchases off
		GlobalSingletonBehaviour<GFVController>.Run();
		Run("scene 2", "frames 10", "tap 720 51", "wait 2", "tap 640 360", "wait 1");
		Assert.Equal("GetFullVersionViewControl", GameObject.Find("UIContainer").transform.GetChild(0).name);
	}

	[Fact]
	public void TheActiveItemPlaysItsPreviewEveryFewSeconds()
	{
		Gallery();
		var game = Box("box00").Find("0_0(Clone)");
		var starts = new List<float>();
		var heard = new List<GameObject>();
		Messenger.AddListener<GameObject>("MiniOnActiveItem", g => heard.Add(g));
		bool playing = false;
		// Runs 960 frames. Each time the sandBox gains a child, a start is recorded; between 0.1
		// and 0.5 s after it, the model must be playing "preview", and a playback must never last
		// beyond 2 s. The && stops starts.Last() from running before anything has been recorded.
		for (int f = 0; f < 60 * 16; f++) {
			Host.Frame();
			bool now = game.Find("sandBox").childCount > 0;
			if (now && !playing) {
				starts.Add(Time.time);
				Assert.Equal("scenario_ACT(Clone)", game.Find("sandBox").GetChild(0).name);
			}
			if (now && starts.Count > 0 && Time.time - starts.Last() > 0.1f && Time.time - starts.Last() < 0.5f)
				Assert.True(game.Find("model").GetComponent<Animation>().IsPlaying("preview"));
			Assert.False(now && Time.time - starts.Last() > 2f);
			playing = now;
		}
		Assert.True(starts.Count >= 2, string.Join(" ", starts));
		// Needs at least two starts, 5 to 8.6 s apart, and every active-item message must name
		// this game.
		Assert.InRange(starts[1] - starts[0], 5f, 8.6f);
		Assert.All(heard, g => Assert.Same(game.gameObject, g));
	}

	// the scenario statics that a game leaves behind (as home clears them)
	static void ResetScenario()
	{
		// Clears the scenario statics, so the choose and toplay variables that the launch tests
		// read start unset.
		ScenarioPlayer.global_vars.Clear();
		ScenarioStages.Stage_Draw.OnLevelWasLoaded();
		ScenarioStages.Stage_Draw.trigger_random_color = false;
	}

	[Fact]
	public void ALaunchedGameIsColouredWithTheToolbarAndHomeReturnsToIt()
	{
		bool measured = ContourAnalyzisSettings.PerformanceMeasured;
		float resolution = ContourAnalyzisSettings.AutoSpatialResolution, pixels = ContourAnalyzisSettings.MaxBakingPixels;
		// The three statics are saved above and restored in the finally block, since other tests
		// in the process read them.
		ContourAnalyzisSettings.PerformanceMeasured = true; // the painting resolution of a slow device, not this machine's
		ContourAnalyzisSettings.AutoSpatialResolution = 4f;
		ContourAnalyzisSettings.MaxBakingPixels = 0f;
		ResetScenario();
		var data = Gallery();
		try {
			// Moves to box01 and opens it. After 2.9 s the fader is almost opaque and the gallery
			// is still shown; 0.4 s later both the gallery and the main UI are hidden, and 0.5 s
			// after that game 0_1 and its drawing GUI are shown.
			Run("tap 1100 360", "wait 1", "tap 640 360", "wait 2.9");
			Assert.True(GameObject.Find("_fvtAuto_MgScreenFader").GetComponent<Renderer>().material.color.a > 0.9f);
			Assert.True(Shown("gallery"));
			Run("wait 0.4");
			Assert.False(Shown("gallery") || Shown("mainUIView"));
			Run("wait 0.5");
			var game = GameObject.Find("MainSceneObject/0_1");
			var scenario = game.transform.Find("scenario").GetComponent<ScenarioPlayer>();
			Assert.True(game.activeInHierarchy && scenario.gameObject.activeSelf);
			Assert.True(Shown("GUI/AnimDrawGUI_New") && Shown("GUI/ChooseScriptMini") && Shown("GUI/ContourAnalyzisSettings"));
			Run("wait 1");
			Assert.Equal("1", ScenarioPlayer.global_vars["[choose]"]);
			// The scenario waits, disabled, with "[choose]" set to "1" until a button is tapped;
			// the tap at (540, 80) picks drawing ("[toplay]" is "0").
			Assert.False(scenario.enabled);

			Run("tap 540 80", "wait 2");
			Assert.True(scenario.enabled);
			Assert.Equal("0", ScenarioPlayer.global_vars["[toplay]"]);
			var disc = game.transform.Find("model/zone_disc");
			var square = game.transform.Find("model/zone_square");
			Assert.NotNull(disc.Find("<DrawingZone>"));

			var cas = ContourAnalyzisSettings.Instance;
			var chip = GameObject.Find("AnimDrawGUI_New/c1:color=230,40,40").transform;
			var eraser = GameObject.Find("AnimDrawGUI_New/c5:color=eraser").transform;
			// The eraser's scale is read before any chip is selected and serves as the unselected
			// size; a selected chip grows to 1.3 times it.
			float size = eraser.localScale.x;
			Run("tap 70 620", "frames 30");
			Assert.Equal(new Color32(230, 40, 40, 255), cas.MarkerColor);
			Assert.Equal(1.3f, chip.localScale.x / size, 2);
			// Eleven horizontal strokes, at y = 280 to 480 in steps of 20, run from x = 400 to
			// 630; filling the disc moves drawing on to the square and leaves the disc's temporary
			// save.
			for (int y = 280; y <= 480; y += 20) {
				Run("down 400 " + y);
				foreach (int x in new[] { 440, 480, 520, 560, 600, 630 })
					Run("move " + x + " " + y);
				Run("up");
			}
			Until(() => square.Find("<DrawingZone>") != null && disc.Find("<DrawingZone>") == null, "the square comes after the disc");
			Assert.True(File.Exists(Path.Combine(data, "TemporaryTextures/MiniGame_0_1_disc.painting")));

			var shots = Path.Combine(data, "Screenshots");
			// The screenshot button; the wait holds until exactly one PNG exists and the encoder
			// has gone back to inactive.
			Run("tap 1210 540");
			Until(() => Directory.Exists(shots) && Directory.GetFiles(shots, "*.png").Length == 1 && Screenshotter.ScreenshotEncodingState == Screenshotter.EncodingState.inactive, "a PNG");
			Run("tap 1110 80");
			Until(() => disc.Find("<DrawingZone>") != null && square.Find("<DrawingZone>") == null, "prev: the disc again");
			Run("tap 1210 80");
			Until(() => square.Find("<DrawingZone>") != null && disc.Find("<DrawingZone>") == null, "next: the square");

			// The eraser at (70, 260), then the random chip at (70, 170) three times: each tap
			// turns the chip, turns the eraser off and picks a colour, and the three colours must
			// all differ.
			Run("tap 70 260", "frames 30");
			Assert.True(cas.MarkerIsEraser);
			Assert.Equal(1.3f, eraser.localScale.x / size, 2);
			var random = GameObject.Find("AnimDrawGUI_New/c6:color=random").transform;
			var picked = new List<Color32>();
			for (int i = 0; i < 3; i++) {
				Run("tap 70 170", "frames 5");
				Assert.NotEqual(0f, random.localEulerAngles.z);
				Run("wait 1");
				Assert.False(cas.MarkerIsEraser);
				picked.Add(cas.MarkerColor);
			}
			Assert.Equal(3, picked.Distinct().Count());

			// The button at (1210, 440) ends the drawing: "[enddraw]" becomes "1", the square
			// loses its drawing zone, and both zones are saved under SavedTextures. The button at
			// (1210, 640) then returns to the gallery on box01.
			Run("tap 1210 440");
			Until(() => ScenarioPlayer.global_vars.ContainsKey("[enddraw]"), "cheat: the end");
			Assert.Equal("1", ScenarioPlayer.global_vars["[enddraw]"]);
			Assert.Null(square.Find("<DrawingZone>"));
			foreach (var zone in new[] { "disc", "square" })
				Assert.True(File.Exists(Path.Combine(data, "SavedTextures/MiniGame_0_1_" + zone + ".painting")));

			Run("tap 1210 640", "wait 2");
			Assert.Equal("box01", Centre());
		} finally {
			ResetScenario();
			ContourAnalyzisSettings.PerformanceMeasured = measured;
			ContourAnalyzisSettings.AutoSpatialResolution = resolution;
			ContourAnalyzisSettings.MaxBakingPixels = pixels;
		}
	}

	/// <summary>
	/// The button at (740, 80) sets "[toplay]" to "1", plays the model's "dance" animation and
	/// never builds a drawing zone on the disc.
	/// </summary>
	[Fact]
	public void TheDancingButtonPlaysTheDanceInsteadOfDrawing()
	{
		ResetScenario();
		Gallery();
		try {
			Run("tap 1100 360", "wait 1", "tap 640 360", "wait 4.5");
			var game = GameObject.Find("MainSceneObject/0_1");
			Assert.Equal("1", ScenarioPlayer.global_vars["[choose]"]);
			Run("tap 740 80", "wait 2");
			Assert.Equal("1", ScenarioPlayer.global_vars["[toplay]"]);
			Assert.True(game.transform.Find("model").GetComponent<Animation>().IsPlaying("dance"));
			Assert.Null(game.transform.Find("model/zone_disc/<DrawingZone>"));
		} finally {
			ResetScenario();
		}
	}

	[Fact]
	public void PlaneFaderAndTransparentEffectFadeTheirMaterials()
	{
		StartupTests.Start();
		int back = 0;
		MgPlaneFader.StartPlaneFader(f => back++);
		var fader = MgPlaneFader.instance;
		var cam = Camera.main;
		// The fader sits 0.1 in front of the camera's near plane and is as tall as the
		// orthographic view, 2 × orthographicSize.
		Assert.Equal(cam.transform.position.z + cam.nearClipPlane + 0.1f, fader.transform.position.z, 3);
		Assert.Equal(2f * cam.orthographicSize, fader.transform.localScale.y, 3);
		var alphas = new List<float>();
		// Records alpha until the fader is destroyed, for at most 180 frames: it must peak at
		// 0.85, end below 0.02 and call its callback exactly once.
		for (int f = 0; f < 180 && fader != null; f++) {
			alphas.Add(fader.GetComponent<Renderer>().material.color.a);
			Host.Frame();
		}
		Assert.Equal(0.85f, alphas.Max(), 2);
		Assert.InRange(alphas.Last(), 0f, 0.02f);
		Assert.Equal(1, back);
		Assert.True(fader == null && MgPlaneFader.instance == null);

		var glass = Quad("glass");
		var shadow = Quad("shadow");
		var fx = glass.AddComponent<MgTransparentEffect>();
		fx.targetInvertedEffect = shadow;
		// The effect ignores events whose stringParameter names another object; one naming "glass"
		// fades that object to 0 while its inverted target, the shadow, stays at 1.
		Messenger.Broadcast("AE_TransparentEffect", new AnimationEvent { stringParameter = "other", floatParameter = 0f, intParameter = 30 });
		Run("wait 1");
		Assert.Equal(1f, glass.GetComponent<Renderer>().material.color.a);
		Messenger.Broadcast("AE_TransparentEffect", new AnimationEvent { stringParameter = "glass", floatParameter = 0f, intParameter = 30 });
		Run("frames 15");
		Assert.InRange(glass.GetComponent<Renderer>().material.color.a, 0.2f, 0.8f);
		Run("wait 1");
		Assert.Equal(0f, glass.GetComponent<Renderer>().material.color.a, 3);
		Assert.Equal(1f, shadow.GetComponent<Renderer>().material.color.a, 3);
	}

	static GameObject Quad(string name)
	{
		var go = new GameObject(name);
		go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Color"));
		return go;
	}

	[Fact]
	public void ScreenFlashParticlesLightAndUberShaderVariants()
	{
		StartupTests.Start();
		var flash = new GameObject("flash").AddComponent<ScreenFader>();
		Run("frames 2");
		// ScreenFader starts with direction −1; setting the static dir to 2 starts a new run, and
		// each run returns to 0 within 0.6 s.
		Assert.Equal(-1, flash.direction);
		Run("wait 0.6");
		Assert.Equal(0, flash.direction);
		ScreenFader.dir = 2;
		Run("frames 2");
		Assert.Equal(2, flash.direction);
		Run("wait 0.6");
		Assert.Equal(0, flash.direction);

		float screenDpi = Screen.dpi;
		foreach (float dpi in new[] { 320f, 160f }) {
			Screen.dpi = dpi;
			var go = new GameObject("sparks");
			go.SetActive(false);
			var resize = go.AddComponent<ParticelResize>();
			var emitter = go.GetComponent<ParticleEmitter>();
			emitter.minSize = 1f;
			emitter.maxSize = 2f;
			resize.resizeParam[AppState.Instance.Aspect] = new ParticelResize.ResizeParams { scaleSize = 2f, isFullParam = true, offsetPosition = Vector3.up };
			go.SetActive(true);
			Run("frames 2");
			// The 2× size factor and the offset apply only above threshold_dpi, so the two dpi
			// values check both sides. For example, 320 above the threshold expects sizes 2 and 4
			// and the offset Vector3.up. Screen.dpi is restored after the loop.
			float k = dpi > resize.threshold_dpi ? 2f : 1f;
			Assert.Equal(new[] { k, 2f * k }, new[] { emitter.minSize, emitter.maxSize });
			Assert.Equal(dpi > resize.threshold_dpi ? Vector3.up : Vector3.zero, go.transform.localPosition);
		}
		Screen.dpi = screenDpi;

		var lamp = new GameObject("lamp");
		lamp.transform.position = new Vector3(1f, 2f, 3f);
		lamp.AddComponent<BelderoUberLight>();
		var light = lamp.GetComponent<Light>();
		light.type = LightType.Point;
		light.range = 2f;
		light.color = Color.red;
		light.intensity = 0.5f;
		Run("frames 1");
		// With range 2, the fourth component of "_LightPosSize" is 0.25, and "_LightColor" carries
		// the intensity in its fourth component. Both globals are zeroed afterwards so that later
		// tests do not see them.
		Assert.Equal(new Vector4(1f, 2f, 3f, 0.25f), Shader.GetGlobalVector("_LightPosSize"));
		Assert.Equal(new Vector4(1f, 0f, 0f, 0.5f), Shader.GetGlobalVector("_LightColor"));
		Shader.SetGlobalVector("_LightPosSize", Vector4.zero);
		Shader.SetGlobalVector("_LightColor", Vector4.zero);

		// The name "BelderoUber/RGB+A/TVC/Glow" yields separate alpha, constant colour, vertex
		// colour and the name "Glow"; a name outside "BelderoUber" gives an Info that converts to
		// false. Set keeps the constant-colour flag when it switches the effect, which is why
		// "Base" gives the TC variant.
		var info = (BelderoUberShader.Info)"BelderoUber/RGB+A/TVC/Glow";
		Assert.True(info.UseSeparateAlpha && info.UseConstantColor && info.UseVertexColor && info.Name == "Glow");
		Assert.False((BelderoUberShader.Info)"Unlit/Glow");
		var mat = new Material(Shader.Find("Unlit/Transparent"));
		BelderoUberShader.Set(mat, "Glow");
		Assert.Equal("BelderoUber/RGBA/T/Glow", mat.shader.name);
		BelderoUberShader.UseConstantColor(mat, true);
		BelderoUberShader.Set(mat, "Base");
		Assert.Equal("BelderoUber/RGBA/TC/Base", mat.shader.name);
	}
}
