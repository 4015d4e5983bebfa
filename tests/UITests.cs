/*
 * Drives the app's scene 2 through a simulated host (pointer presses, frames, keys, pause and
 * resume) and checks how the UI behaves: press scaling and wobble, language switching, parental
 * gate answers and events, links seen in captured console output, the info, about and exit views,
 * app-link state, quit, the back key, the touch trail and the press tint. Every test first calls
 * Scene2, because the other helpers look up objects in the loaded scene. Tap presses at the screen
 * point of an object's centre, so whatever lies nearest the camera at that point receives the
 * press.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Buttons, languages, the parental gate, links, views, back key, trail, through scene 2.</summary>
public class UITests
{
	/// <summary>Starts the app and loads scene 2 (the gallery with the menu).</summary>
	public static void Scene2(SystemLanguage language = SystemLanguage.English)
	{
		StartupTests.Start(language);
		SceneManager.LoadScene(2);
		// One frame runs so the loaded scene's objects exist before any test looks them up.
		Host.Frame();
	}

	/// <summary>
	/// The z of the result is depth; pointer calls use only x and y.
	/// </summary>
	public static Vector3 ScreenOf(GameObject go) { return Camera.main.WorldToScreenPoint(go.transform.position); }

	/// <summary>Taps the object's centre, then runs the frames of a press (wobble, gate, fades).</summary>
	public static void Tap(GameObject go, int frames = 60)
	{
		Vector3 p = ScreenOf(go);
		Host.PointerDown(p.x, p.y);
		// One held frame between down and up lets the press register before release; the trailing
		// frames let press animations and fades finish.
		Host.Frame();
		Host.PointerUp();
		Host.Frames(frames);
	}

	public static void Tap(string name, int frames = 60) { Tap(GameObject.Find(name), frames); }

	/// <summary>Answers the open gate rightly or wrongly.</summary>
	public static void Gate(bool right, int frames = 60)
	{
		// Call only while a gate is open; with none, view is null and the loop below throws.
		var view = UnityEngine.Object.FindObjectOfType<ParentalGateUIView>();
		foreach (var b in view.GetComponentsInChildren<ParentalGateButton>())
			if (!b.closeButton && (b.answer == view.rightAnswer) == right) {
				Tap(b.gameObject, frames);
				return;
			}
	}

	public static bool GateOpen { get { return UnityEngine.Object.FindObjectOfType<ParentalGateUIView>() != null; } }

	/// <summary>What the app printed while running a (OpenURL, Quit, logs).</summary>
	public static string Output(Action a)
	{
		TextWriter old = Console.Out;
		var w = new StringWriter();
		Console.SetOut(w);
		// Console.Out is restored in finally, so a throwing action does not leave later output
		// captured.
		try { a(); } finally { Console.SetOut(old); }
		return w.ToString();
	}

	[Fact]
	public void TapPressesTheNearestButtonOnly()
	{
		Scene2();
		var review = GameObject.Find("review");
		Vector3 p = ScreenOf(review);
		Host.PointerDown(p.x, p.y);
		Host.Frames(2);
		// After two held frames the button is scaled to 81, which is 0.9 of its resting 90.
		Assert.Equal(81f, review.transform.localScale.x, 3);
		Host.PointerUp();
		Host.Frames(5);
		// Five frames after release the button is still mid-wobble.
		Assert.NotEqual(90f, review.transform.localScale.x);   // the wobble
		Host.Frames(60);
		Assert.Equal(90f, review.transform.localScale.x, 3);
		Assert.True(GateOpen);
		// the gate's back screen is in front of the button now
		Host.PointerDown(p.x, p.y);
		Host.Frames(2);
		Assert.Equal(90f, review.transform.localScale.x, 3);
		Host.PointerUp();
		Host.Frame();
	}

	[Fact]
	public void LanguageButtonsSwitchEverySwitcher()
	{
		Scene2();
		// ru comes first so the loop ends on en, which lets the checks after it confirm that the
		// ru objects are gone or hidden.
		foreach (var lang in new[] { "ru", "en" }) {
			Tap("lang_" + lang);
			Assert.Equal(lang, AppState.instance.CurrentLang.ToString());
			Assert.Equal("title_" + lang, GameObject.Find("title").GetComponent<Renderer>().sharedMaterial.mainTexture.name);
			Assert.Equal("sign_" + lang, GameObject.Find("sign").GetComponent<Renderer>().sharedMaterial.mainTexture.name);
			Assert.NotNull(GameObject.Find("label_" + lang));
			Assert.NotNull(GameObject.Find("head_" + lang));
			Assert.True(GameObject.Find("mark_" + lang).GetComponent<Renderer>().enabled);
			// The flag's y is -290 for ru and -320 for en.
			Assert.Equal(lang == "ru" ? -290f : -320f, GameObject.Find("flag").transform.localPosition.y);
		}
		Assert.Null(GameObject.Find("label_ru"));
		Assert.False(GameObject.Find("mark_ru").GetComponent<Renderer>().enabled);
		// no mesh for the language (nor for the default one): the sign still takes its own texture
		GameObject.Find("sign").GetComponent<MeshLangSwitcher>().rootMeshLocation = "UI/Meshes/none";
		Tap("lang_ru");
		Assert.Equal("sign_ru", GameObject.Find("sign").GetComponent<Renderer>().sharedMaterial.mainTexture.name);
	}

	[Fact]
	public void GateOpensOnceAndAnswersSuccessOrReject()
	{
		Scene2();
		int success = 0, reject = 0;
		Messenger.AddListener(AppState.EventTypes.pgSuccess, () => success++);
		Messenger.AddListener(AppState.EventTypes.pgReject, () => reject++);
		Tap("site");
		Assert.True(AppState.instance.IsShowParentalGate);
		// A second request while a gate is open must not add a view; its callback never runs,
		// since success ends at 1 rather than 100 or more.
		AppState.instance.parentalGateSvc.CreateUIView(p => success += 100);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<ParentalGateUIView>());
		Gate(false);
		Tap("site");
		// The close button counts as a reject too, which brings reject to 2 along with the wrong
		// answer.
		Tap(GameObject.Find("parentalGateUIView_L(Clone)").FindChild("Close"));
		Assert.Equal(0, success);
		Assert.Equal(2, reject);
		Tap("site");
		Gate(true);
		Assert.Equal(1, success);
		Assert.False(AppState.instance.IsShowParentalGate);
		Assert.False(GateOpen);
	}

	[Fact]
	public void LinksOpenAfterARightAnswerOnly()
	{
		Scene2();
		string output = Output(() => {
			Tap("site"); Gate(true);
			Tap("home"); Gate(false);
			Tap("review"); Gate(true);
			// With widgets locked, the last home tap opens no gate, and no link from it or from
			// the wrongly answered tap may appear.
			AppState.instance.lockWidgets = true;
			Tap("home");
		});
		Assert.False(GateOpen);
		Assert.Contains("OpenURL http://melrovik.example/drawing\n", output);
		Assert.Contains("OpenURL http://kids.melrovik.example/\n", output);
		Assert.DoesNotContain("OpenURL http://kids.example", output);
	}

	[Fact]
	public void InfoAndAboutViewsOpenAndClose()
	{
		Scene2();
		MageAppUIViewMode closed = MageAppUIViewMode.Default, shown = MageAppUIViewMode.Default;
		Messenger.AddListener<MageAppUIViewMode>(AppState.EventTypes.closeUIView, m => closed = m);
		Messenger.AddListener<MageAppUIViewMode, bool>(AppState.EventTypes.showUIView, (m, ok) => shown = m);
		Tap("info");
		// 100 frames let the info view finish opening before it is looked up.
		Gate(true, 100);
		Assert.NotNull(GameObject.Find("infoUIView(Clone)"));
		Assert.True((AppState.instance.UIViewMode & MageAppUIViewMode.InfoView) != 0);
		// The language button lies behind the open view, so this tap must leave the language
		// unchanged.
		Tap("lang_ru");   // behind the view
		Assert.Equal(MageAppUILang.en, AppState.instance.CurrentLang);
		Tap(GameObject.Find("infoUIView(Clone)").FindChild("Close"));
		Assert.Null(GameObject.Find("InfoUIViewControl"));
		Assert.Equal(MageAppUIViewMode.InfoView, closed);
		Assert.False(AppState.instance.IsShowUIView);

		Tap("about");
		Gate(true);
		// The about view also reports itself as InfoView when shown.
		Assert.Equal(MageAppUIViewMode.InfoView, shown);
		Tap(GameObject.Find("AboutMelrovik(Clone)").FindChild("btn_close"));
		Assert.Null(GameObject.Find("AboutMelrovik(Clone)"));
		Assert.False(AppState.instance.IsShowUIView);
	}

	[Fact]
	public void AppLinkFollowsWhetherTheAppIsInstalled()
	{
		Scene2();
		try {
			Assert.Null(GameObject.Find("open"));
			Assert.Contains("OpenURL http://kids.example/", Output(() => Tap("drawingFull")));
			bool? heard = null;
			Messenger.AddListener<string, bool>(AppState.EventTypes.adChangeStateAppLink, (key, installed) => heard = installed);
			// Fakes an installed package; the finally block clears the list so other tests see
			// none installed.
			AndroidJavaObject.InstalledPackages.Add("com.melrovik.drawing.mi.full");
			// Pausing and resuming triggers a fresh install check, and the 200 frames give it time
			// to broadcast adChangeStateAppLink.
			Host.Pause(true);
			Host.Pause(false);
			Host.Frames(200);
			Assert.True(heard);
			Assert.NotNull(GameObject.Find("open"));
			Assert.Null(GameObject.Find("store"));
			Assert.DoesNotContain("OpenURL", Output(() => Tap("drawingFull")));
		} finally {
			AndroidJavaObject.InstalledPackages.Clear();
		}
	}

	[Fact]
	public void QuitButtonQuits()
	{
		Scene2();
		Assert.Contains("Quit", Output(() => Tap("quit")));
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void BackKeyClosesTheViewThenAsksTheActivity()
	{
		Scene2();
		Tap("exit");
		Assert.NotNull(GameObject.Find("ExitUIView(Clone)"));
		Assert.True((AppState.instance.UIViewMode & MageAppUIViewMode.InfoView) != 0);
		// The first Escape closes the exit view; the second, with no view open, falls through to
		// the activity, whose log line is checked.
		Host.Key(KeyCode.Escape);
		Host.Frames(30);
		Assert.Null(GameObject.Find("ExitUIView(Clone)"));
		Assert.False(AppState.instance.IsShowUIView);
		string output = Output(() => { Host.Key(KeyCode.Escape); Host.Frames(2); });
		Assert.Contains("出现自带退出界面", output);   // the activity's exitGame
	}

	[Fact]
	public void TouchShowsTheTrailUntilReleased()
	{
		Scene2();
		Host.PointerDown(1000f, 200f);
		Host.Frames(2);
		var trail = GameObject.Find("trail(Clone)");
		Assert.NotNull(trail);
		// The trail spawns at the world point under the touch, compared on x to two decimals.
		Assert.Equal(Camera.main.ScreenToWorldPoint(new Vector3(1000f, 200f, 0f)).x, trail.transform.position.x, 2);
		Host.PointerUp();
		Host.Frames(40);
		Assert.Null(GameObject.Find("trail(Clone)"));
	}

	[Fact]
	public void SelectedButtonIsTintedWhilePressed()
	{
		Scene2();
		var tinted = GameObject.Find("tinted");
		Material m = tinted.GetComponent<Renderer>().sharedMaterial;
		Vector3 p = ScreenOf(tinted);
		Host.PointerDown(p.x, p.y);
		Host.Frame();
		// The tint is checked on the shared material: half grey while held, white again after
		// release.
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), m.GetColor("_Color"));
		Host.PointerUp();
		Host.Frame();
		Assert.Equal(Color.white, m.GetColor("_Color"));
	}
}
