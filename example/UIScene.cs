// The menu part of the gallery scene: the buttons, views and language switchers that the
// app's scene holds. Buttons lie along the top and bottom edges of the screen, under
// AppState's UIContainer (screen pixel = 640 + 0.9375 x, 360 + 0.9375 y of a local x, y).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UIScene
{
	public const float Top = 320f, Bottom = -320f;

	public static void Build()
	{
		Transform ui = AppState.instance.UIContainer.transform;

		// top edge: language, views, links, exit
		Button<SelectLangButton>(ui, "lang_en", -600f, Top, b => b.lang = MageAppUILang.en);
		Button<SelectLangButton>(ui, "lang_ru", -480f, Top, b => b.lang = MageAppUILang.ru);
		Button<InfoButton>(ui, "info", -360f, Top, null);
		Button<SupportButton>(ui, "about", -240f, Top, b => b.modeUIView = MageAppUIViewMode.InfoView);
		Button<UriOpenButton>(ui, "site", -120f, Top, b => b.defaultUri = "http://melrovik.example/drawing");
		Button<UrlHomeButton>(ui, "home", 0f, Top, null);
		Button<ReviewButton>(ui, "review", 120f, Top, null);
		Button<OpenAppLinkButton>(ui, "drawingFull", 240f, Top, b => {
			b.appKey = "drawingFull";
			b.localAppLink = Quad(b.transform, "open", 0f, 0f, 0.5f, 0.5f);
			b.storeAppLink = Quad(b.transform, "store", 0f, 0f, 0.5f, 0.5f);
		});
		var exitView = Resources.Load<GameObject>("UI/ExitUIView");
		Button<OpenUIView>(ui, "exit", 360f, Top, b => {
			b.uiView = exitView;
			b.uiViewMode = MageAppUIViewMode.InfoView;
			var back = b.gameObject.AddComponent<UIViewRecognizer>();
			back.exitView = exitView;
			back.ExitViewMode = MageAppUIViewMode.InfoView;
		});
		Button<QuitAppBtn>(ui, "quit", 480f, Top, null);
		Button<BaseSelectedButtonWidget>(ui, "tinted", 600f, Top, null);

		// bottom edge, left and right of the gallery's pack buttons: locked products, language
		// switchers, cross-promotion
		Button<IAPUILockButton>(ui, "lock_red", -600f, Bottom, b => b.productId = "com.melrovik.drawing.mi.red");
		Button<IAPUILockButton>(ui, "lock_orange", -480f, Bottom, b => b.productId = "com.melrovik.drawing.mi.orange");
		Make<IAPUILinkedLock>(Quad(ui, "chain_red", -540f, Bottom, 30f, 30f), l => l.productId = "com.melrovik.drawing.mi.red");
		Button<InfoButton>(ui, "promo", 600f, Bottom, b => b.infoSettings.customInfoUIView = false);

		Make<TextureLangSwitcher>(Quad(ui, "title", -350f, Bottom, 160f, 60f), null);
		Make<MeshLangSwitcher>(Quad(ui, "sign", -220f, Bottom, 80f, 60f), null);
		var labels = Group(ui, "labels", 220f, Bottom);
		Make<ObjectLangSwitcher>(labels, s => s.settings.langObjects = new Dictionary<MageAppUILang, GameObject> {
			{ MageAppUILang.en, Quad(labels.transform, "label_en", 0f, 0f, 80f, 40f) },
			{ MageAppUILang.ru, Quad(labels.transform, "label_ru", 0f, 0f, 80f, 40f) } });
		Make<PositionLangSwitcher>(Quad(ui, "flag", 320f, Bottom, 60f, 40f), s => s.localPositions.positions = new Dictionary<MageAppUILang, Vector3> {
			{ MageAppUILang.none, new Vector3(320f, Bottom, 0f) },
			{ MageAppUILang.ru, new Vector3(320f, Bottom + 30f, 0f) } });
		var marks = Group(ui, "marks", 420f, Bottom);
		Make<RendererLangSwitcher>(marks, s => s.settings.activateRendererCurrLang = new Dictionary<MageAppUILang, GameObject> {
			{ MageAppUILang.en, Quad(marks.transform, "mark_en", 0f, 0f, 60f, 40f) },
			{ MageAppUILang.ru, Quad(marks.transform, "mark_ru", 0f, 0f, 60f, 40f) } });
		var heads = Group(ui, "heads", 510f, Bottom);
		Make<Select_Lang_GObj>(heads, s => {
			s.ruGO = Quad(heads.transform, "head_ru", 0f, 0f, 60f, 40f);
			s.enGO = Quad(heads.transform, "head_en", 0f, 0f, 60f, 40f);
			s.chGO = Quad(heads.transform, "head_cn", 0f, 0f, 60f, 40f);
		});

		// the finger trail: its own camera drawing an effect object at the touch
		var trail = new GameObject("TouchEffect");
		trail.transform.position = new Vector3(0f, 0f, -10f);
		var eye = new GameObject("touchCamera");
		eye.transform.parent = trail.transform;
		eye.transform.localPosition = Vector3.zero;
		eye.AddComponent<Camera>().orthographic = true;
		var effect = Quad(eye.transform, "trail", 0f, 0f, 40f, 40f);
		effect.SetActive(false);
		Make<TouchEffect>(eye, t => t.effectTouch = effect);
	}

	/// <summary>An empty object under parent, at local x, y.</summary>
	static GameObject Group(Transform parent, string name, float x, float y)
	{
		var go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	/// <summary>A quad with the UI material under parent, at local x, y (z 0), size w x h.</summary>
	static GameObject Quad(Transform parent, string name, float x, float y, float w, float h)
	{
		var go = Group(parent, name, x, y);
		go.transform.localScale = new Vector3(w, h, 1f);
		go.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("UI/Meshes/quad");
		go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("UI/Materials/ui");
		return go;
	}

	/// <summary>Adds T to go while go is inactive, sets its fields, then activates go (Awake reads them).</summary>
	static T Make<T>(GameObject go, Action<T> set) where T : Component
	{
		go.SetActive(false);
		var c = go.AddComponent<T>();
		if (set != null)
			set(c);
		go.SetActive(true);
		return c;
	}

	/// <summary>A 90 px button: a quad with a box collider and the button component T.</summary>
	static T Button<T>(Transform parent, string name, float x, float y, Action<T> set) where T : Component
	{
		var go = Quad(parent, name, x, y, 90f, 90f);
		go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.1f);
		return Make(go, set);
	}
}
