// The scenes that Unity would load from its scene files, built in code: each holds the
// objects that the app's scene holds.
using UnityEngine;

/// <summary>
/// Scene indices 0 and 2 are the ones that levelLoad and sceneToLoad below refer to.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Host.RegisterScene(0, Logo);
		Host.RegisterScene(2, Gallery);
	}

	/// <summary>The main camera, as every scene of the app has one.</summary>
	public static Camera MainCamera()
	{
		var go = new GameObject("Main Camera");
		// The tag makes this camera Camera.main, which UIScene.Build uses to find mainUIView.
		go.tag = "MainCamera";
		go.transform.position = new Vector3(0f, 0f, -10f);
		var camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 384f;
		return camera;
	}

	/// <summary>Scene 0: the first scene; its components bring the app up in their Awake, and the
	/// painting performance test measures the device, then loads the gallery.</summary>
	static void Logo()
	{
		MainCamera();
		GlobalSingletonBehaviour<AppState>.Run();
		var settings = new GameObject("ContourAnalyzisSettings").AddComponent<ContourAnalyzisSettings>();
		settings.DrawingZoneMaterial = Resources.Load<Material>("MiniGame/Materials/drawingZone");
		var test = new GameObject("PaintingPerformanceTest");
		// The object stays inactive while its fields are set, so its Awake runs on SetActive(true)
		// and already sees TestOncePerInstall and levelLoad.
		test.SetActive(false);
		var performance = test.AddComponent<PaintingPerformanceTest>();
		performance.TestOncePerInstall = true;
		performance.levelLoad = 2;
		test.SetActive(true);
	}

	/// <summary>Scene 2: the gallery with the app's menu buttons and views; its camera fades the
	/// scene in and restarts the game after a long pause.</summary>
	static void Gallery()
	{
		var camera = MainCamera().gameObject;
		camera.AddComponent<SceneFader>();
		// Scene 2 is this gallery scene, so the restarter reloads it.
		camera.AddComponent<PausedGameRestarter>().sceneToLoad = 2;
		GalleryScene.Build();
		// This runs after GalleryScene.Build because it looks up mainUIView under the camera.
		UIScene.Build();
	}
}
