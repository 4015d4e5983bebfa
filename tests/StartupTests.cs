/*
 * Starts the app from scene 0 through Program.Start, in a data folder under the temp path. It then
 * checks the services scene 0 creates, the settings read from JSON assets, the choice of language
 * and the view-mode flags. Start and StartInBareScene are shared by the other test classes. The
 * assembly attribute turns off parallel tests, because all tests share static app state and one
 * host.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The app's start-up from scene 0, its settings, languages and view modes.</summary>
public class StartupTests
{
	/// <summary>Starts the app as the example does, in a new data folder (or the one given).</summary>
	public static string Start(SystemLanguage language = SystemLanguage.English, string data = null)
	{
		// Passing an existing folder restarts over its stored state, as the language test does.
		data = data ?? Path.Combine(Path.GetTempPath(), "mi-tests", Guid.NewGuid().ToString("N"));
		Program.Start(data, language);
		return data;
	}

	/// <summary>Starts the app (scene 0 loads the gallery), then a bare scene that holds the main camera.</summary>
	public static string StartInBareScene()
	{
		var data = Start();
		// Scene 1 is registered as a scene that holds only the main camera.
		Host.RegisterScene(1, () => Scenes.MainCamera());
		UnityEngine.SceneManagement.SceneManager.LoadScene(1);
		return data;
	}

	[Fact]
	public void SceneZeroStartsTheAppAndItsServices()
	{
		Start();
		Host.Frames(30);
		foreach (var name in new[] { "AppState", "AppPushController", "AppDomainController", "IAPProxyService", "InputMT", "CPStateController" })
			Assert.NotNull(GameObject.Find(name));
		Assert.NotNull(AppState.instance.parentalGateSvc);
		Assert.Same(Camera.main.transform, AppState.instance.UIContainer.transform.parent);
	}

	[Fact]
	public void SettingsComeFromTheirJsonAssets()
	{
		Start();
		Assert.Equal(MageAppType.Lite, AppSettings.instance.appInfo.activeAppType);
		Assert.True(AppSettings.instance.IAP.enabled);
		Assert.True(InAppProducts.instance.GetUnlock("com.melrovik.drawing.mi.blue"));
		Assert.False(InAppProducts.instance.GetUnlock("com.melrovik.drawing.mi.red"));
		Assert.Contains("com.melrovik.drawing.mi.unlockfull", InAppProducts.instance.GetInAppProductIds());
	}

	[Fact]
	public void LanguageFollowsTheSystemThenTheStoredChoice()
	{
		var data = Start(SystemLanguage.Russian);
		Assert.Equal(MageAppUILang.ru, AppState.instance.CurrentLang);
		MageAppUILang heard = MageAppUILang.none;
		Messenger.AddListener<MageAppUILang>(AppState.EventTypes.langUI, l => heard = l);
		AppState.instance.CurrentLang = MageAppUILang.en;
		Assert.Equal(MageAppUILang.en, heard);

		// Restarting in the same folder, the stored en choice wins over the Russian system
		// language.
		Start(SystemLanguage.Russian, data);
		Assert.Equal(MageAppUILang.en, AppState.instance.CurrentLang);
		Start(SystemLanguage.German);
		// A fresh folder with a German system still has en as its default language.
		Assert.Equal(MageAppUILang.en, AppState.instance.DefaultLang);
	}

	[Fact]
	public void ViewModeFlagsTellWhichViewIsShown()
	{
		Start();
		var app = AppState.instance;
		Assert.False(app.IsShowUIView);
		app.UIViewMode = MageAppUIViewMode.DummyView;
		// DummyView alone does not count as a shown view. Combined with the parental gate, both
		// flags read true.
		Assert.False(app.IsShowUIView);
		app.UIViewMode |= MageAppUIViewMode.ParentalGateView;
		Assert.True(app.IsShowUIView && app.IsShowParentalGate && app.IsShowDummyView);
		app.UIViewMode = MageAppUIViewMode.InAppActionView;
		Assert.True(app.IsShowInAppUIView);
		// ApplyPlayMakerUIView returns false while the in-app view is shown and true for the
		// normal view.
		Assert.False(app.ApplyPlayMakerUIView());
		app.UIViewMode = MageAppUIViewMode.NormalView;
		Assert.True(app.ApplyPlayMakerUIView());
	}
}
