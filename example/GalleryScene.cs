// The gallery part of scene 2, built in code as the app's Unity scene holds it: on the main camera
// the gallery strip, the pack buttons and the UI container; MainSceneObject with the games (each a colouring
// template with its scenario and its _ACT preview); the GUI with the drawing toolbar; the GameController.
using System.IO;
using UnityEngine;
using Beldero.Utils;

public static class GalleryScene
{
	const int Packs = 2, ItemsInPack = 6;

	public static void Build()
	{
		var cam = Camera.main;
		var camGo = cam.gameObject;
		camGo.AddComponent<Screenshotter>();

		// The gallery sits 10 units ahead of the camera along its local forward axis; the
		// mainUIView and UIContainer holders below sit at the same depth.
		var gallery = Child("gallery", camGo.transform, new Vector3(0f, 0f, 10f)).AddComponent<MiniGalleryController>();
		gallery.workCamera = cam;
		gallery.lockItem = Resources.Load<GameObject>("MiniGame/lockItem");
		// sourceBoxes gets one prefab per pack, loaded as box0 and box1, so the array length
		// follows Packs.
		gallery.sourceBoxes = new GameObject[Packs];
		for (int p = 0; p < Packs; p++)
			gallery.sourceBoxes[p] = Resources.Load<GameObject>("MiniGame/box" + p);

		var mainUIView = Child("mainUIView", camGo.transform, new Vector3(0f, 0f, 10f));
		for (int p = 0; p < Packs; p++) {
			// The pack buttons are spaced 170 apart around the centre: pack 0 at x = -85 and pack
			// 1 at x = 85, both at y = -330. The sprite is scaled to 120.
			var button = Sprite("pack" + p, mainUIView.transform, new Vector3(170f * p - 85f, -330f, -1f), 120f, "MiniGame/Materials/box" + p);
			// The collider size is in local units, so the sprite's scale of 120 also scales the
			// collider's 1×1 face.
			button.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.1f);
			Sprite("icon", button.transform, new Vector3(0f, 0f, -0.1f), 1f, "MiniGame/Materials/widget");
			button.AddComponent<MiniPackSelect>().packIndex = p;
		}
		Child("UIContainer", camGo.transform, new Vector3(0f, 0f, 10f));

		// the games: "<pack>_<item>", all at the place the camera looks at; only a launched one comes on
		var disc = new ZoneTemplate("disc", (u, v) => (u - 0.5f) * (u - 0.5f) + (v - 0.5f) * (v - 0.5f) < 0.2f);
		var square = new ZoneTemplate("square", (u, v) => Mathf.Abs(u - 0.5f) < 0.4f && Mathf.Abs(v - 0.5f) < 0.4f);
		var games = new GameObject("MainSceneObject").transform;
		// Games are named "pack_item", from "0_0" to "1_5", which gives 12 in all.
		for (int p = 0; p < Packs; p++)
			for (int i = 0; i < ItemsInPack; i++)
				Game(games, p + "_" + i, disc, square);

		var gui = new GameObject("GUI");
		gui.AddComponent<MouseEmulator>();
		Toolbar(gui.transform);
		// These GUI holders are created inactive, so their components only wake when something
		// activates them.
		Child("ChooseScriptMini", gui.transform, Vector3.zero, false).AddComponent<ChooseScriptMini>();
		var cas = Child("ContourAnalyzisSettings", gui.transform, Vector3.zero, false).AddComponent<ContourAnalyzisSettings>();
		cas.DrawingZoneMaterial = Resources.Load<Material>("MiniGame/Materials/drawingZone");
		cas.FillingAndDrawingMaterial = Resources.Load<Material>("MiniGame/Materials/fillingAndDrawing");
		// With a setting of 0.8, a zone counts as complete at 80% coverage, down from the class
		// default of 0.9.
		cas.SufficientCompleteness = 0.8f;

		var controller = new GameObject("GameController");
		controller.tag = "GameController";
		controller.AddComponent<MiniGameRunner>();
	}

	// One game: its picture of two zones (the gallery's preview), the scenario that colours them after the choice
	// between drawing and dancing, and the _ACT preview that the gallery plays on the active item.
	static void Game(Transform parent, string name, ZoneTemplate a, ZoneTemplate b)
	{
		// The game is created inactive before its components and children are added, so
		// MiniItemController and the scenario players wait for activation.
		var game = Child(name, parent, Vector3.zero, false);
		game.AddComponent<MiniItemController>();
		var model = Child("model", game.transform, Vector3.zero);
		var anim = model.AddComponent<Animation>();
		anim.AddClip(Clip("dance", 2f), "dance");
		anim.AddClip(Clip("preview", 1f), "preview");
		// The two zones of a picture sit at x = -140 and x = 140. Both take the game's name, which
		// makes their SrcPath unique.
		var zoneA = a.Drawable(model.transform, new Vector3(-140f, 20f, 0f), name);
		var zoneB = b.Drawable(model.transform, new Vector3(140f, 20f, 0f), name);

		// The entries run in order. The "if" entry holds its two nested entries as subentries. The
		// objects passed with "anim", "print" and "draw" are the model and the zones.
		Scenario(game.transform, "scenario",
			E("wait 1"),
			E("[choose] := 1"),
			E("wait 0.1"),
			E("if [toplay] = 1", null,
				E("anim dance", model),
				E("wait 0.5 ^")),
			E("draw", zoneA),
			E("draw", zoneB),
			E("enddraw 1"),
			E("anim dance", model));
		Scenario(game.transform, "scenario_ACT",
			E("print preview", model),
			E("anim preview", model),
			E("getscenario me 0"),
			E("destroy {me}"));
	}

	static void Scenario(Transform parent, string name, params ScenarioEntry[] lines)
	{
		var player = Child(name, parent, Vector3.zero, false).AddComponent<ScenarioPlayer>();
		// The lines become the children of the player's root entry, in the order given.
		player.root.subentries.AddRange(lines);
	}

	/// <summary>
	/// This builds one scenario entry: its text, an optional object, and any nested entries, which
	/// become its subentries.
	/// </summary>
	static ScenarioEntry E(string line, Object obj = null, params ScenarioEntry[] nested)
	{
		var entry = new ScenarioEntry();
		entry.val_data = line;
		entry.obj_data = obj;
		entry.subentries.AddRange(nested);
		return entry;
	}

	/// <summary>
	/// The clip carries no curves, only a name and a length, so AddClip can register it under that
	/// name.
	/// </summary>
	static AnimationClip Clip(string name, float length)
	{
		var clip = new AnimationClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	// The drawing GUI (toolbar widgets named as GUI_Reactions_New reads them, screen pixels of a 1280x720 screen)
	static void Toolbar(Transform gui)
	{
		var root = Child("AnimDrawGUI_New", gui, new Vector3(0f, 0f, -1f), false);
		root.AddComponent<Animation>().AddClip(Clip("Choose", 0.5f), "Choose");
		root.AddComponent<SpriteGUIController>();
		root.AddComponent<GUI_Reactions_New>();
		string[] colors = { "230,40,40", "40,180,60", "40,90,230", "250,210,40", "eraser", "random" };
		for (int i = 0; i < colors.Length; i++)
			Widget(root.transform, "c" + (i + 1) + ":color=" + colors[i], 70f, 620f - 90f * i, 80f);
		// Find depends on the exact name built in the loop for i = 5; changing the prefix or that
		// entry makes Find return null here.
		root.transform.Find("c6:color=random").gameObject.AddComponent<WidgetSwirlReaction>();
		Widget(root.transform, "btn:home", 1210f, 640f, 80f);
		Off(Widget(root.transform, "btn:camera", 1210f, 540f, 80f));
		Widget(root.transform, "btn:cheat", 1210f, 440f, 80f);
		Widget(root.transform, "btn:arrow", 1210f, 340f, 80f);
		Off(Widget(root.transform, "btn:prev", 1110f, 80f, 80f));
		Off(Widget(root.transform, "btn:next", 1210f, 80f, 80f));
		Widget(root.transform, "btn:drawing", 540f, 80f, 100f);
		Widget(root.transform, "btn:dancing", 740f, 80f, 100f);
	}

	static GameObject Widget(Transform parent, string name, float screenX, float screenY, float screenSize)
	{
		const float units = 768f / 720f; // world units per screen pixel (orthographic size 384)
		// The screen centre (640, 360) maps to the origin. For example, btn:home at (1210, 640)
		// lands at about (608, 298.7), and its size of 80 becomes about 85.3 units.
		var pos = new Vector3((screenX - 640f) * units, (screenY - 360f) * units, 0f);
		var widget = Sprite(name, parent, pos, screenSize * units, "MiniGame/Materials/widget");
		widget.AddComponent<SpriteGUIWidget>();
		widget.AddComponent<WidgetWobbleReaction>();
		return widget;
	}

	// the greyed state of a widget, its first child
	static void Off(GameObject widget)
	{
		Sprite("off", widget.transform, new Vector3(0f, 0f, -0.1f), 1f, "MiniGame/Materials/lock");
	}

	static GameObject Sprite(string name, Transform parent, Vector3 pos, float size, string material)
	{
		var go = Child(name, parent, pos);
		go.transform.localScale = new Vector3(size, size, 1f);
		go.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("UI/Meshes/quad");
		go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>(material);
		return go;
	}

	static GameObject Child(string name, Transform parent, Vector3 localPos, bool active = true)
	{
		var go = new GameObject(name);
		// Deactivating the object before any component is added holds back Awake and OnEnable of
		// everything the caller adds next.
		if (!active)
			go.SetActive(false);
		// Passing false keeps the object's local transform, so the local position set next is
		// relative to the parent.
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPos;
		return go;
	}

	// A colouring template made in code: the distance-field texture (R: the outline, G and A: the zone) and the
	// metadata written with ContourMetadata, where every reference-map pixel inside the shape is a contour point.
	public class ZoneTemplate
	{
		const int Size = 64, RefSize = 32;
		Material material;
		TextAsset metadata;

		public ZoneTemplate(string name, System.Func<float, float, bool> inside)
		{
			var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
			tex.name = name;
			var pixels = new Color32[Size * Size];
			for (int y = 0; y < Size; y++)
				for (int x = 0; x < Size; x++) {
					bool inZone = Inside(inside, x, y, Size);
					// A pixel is outline when it is inside the shape and at least one of its four
					// neighbours is not. For the square, x runs 6..57; x = 6 is outline because x
					// = 5 samples u ≈ 0.086, which lies outside.
					bool outline = inZone && !(Inside(inside, x - 1, y, Size) && Inside(inside, x + 1, y, Size) && Inside(inside, x, y - 1, Size) && Inside(inside, x, y + 1, Size));
					byte zone = (byte)(inZone ? 255 : 0);
					// Rows are laid out y-major. R is 255 only on the outline, and G and A are 255
					// across the whole zone.
					pixels[x + y * Size] = new Color32((byte)(outline ? 255 : 0), zone, 0, zone);
				}
			tex.SetPixels32(pixels);
			tex.Apply();
			material = new Material(Shader.Find("Unlit/Transparent"));
			material.name = name;
			material.mainTexture = tex;

			var meta = new ContourMetadata();
			meta.RefMap = new ContourRefMap(new Pixmap<int>(RefSize, RefSize));
			meta.Points = new System.Collections.Generic.List<ContourPoint>();
			// For RefSize 32 this gives 16 × 33 = 528, the index of pixel (16, 16). That pixel is
			// inside both templates, so every outside reference-map pixel points to an in-zone
			// pixel.
			int centre = RefSize / 2 * (RefSize + 1);
			for (int y = 0; y < RefSize; y++)
				for (int x = 0; x < RefSize; x++) {
					bool inZone = Inside(inside, x, y, RefSize);
					// An in-zone pixel refers to its own index.
					meta.RefMap.pixels[x + y * RefSize] = inZone ? x + y * RefSize : centre;
					if (inZone) {
						meta.TotalCount++;
						// Only pixels with both coordinates even become weight-1 points. For the
						// square, x and y each run 3..28, so TotalCount reaches 676 and there are
						// 13 × 13 = 169 points.
						if (x % 2 == 0 && y % 2 == 0)
							meta.Points.Add(new ContourPoint(x, y, 1));
					}
				}
			// TotalWeight takes the full in-zone pixel count, for example 676 for the square.
			meta.TotalWeight = meta.TotalCount;
			meta.AverageRadius = 0.1f;
			var stream = new MemoryStream();
			// The serialized metadata bytes are wrapped in a TextAsset, so the drawable receives
			// them as its MetadataFile.
			meta.Write(new BinaryWriter(stream));
			metadata = new TextAsset(stream.ToArray());
			metadata.name = name;
		}

		static bool Inside(System.Func<float, float, bool> inside, int x, int y, int size)
		{
			// Sampling at pixel centres keeps u and v inside (0, 1). Out-of-range neighbours such
			// as x = -1 map just below 0 and fall outside both shapes.
			return inside((x + 0.5f) / size, (y + 0.5f) / size);
		}

		public GameObject Drawable(Transform parent, Vector3 pos, string game)
		{
			var zone = Child("zone_" + material.name, parent, pos);
			zone.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("MiniGame/Meshes/zone");
			zone.AddComponent<MeshRenderer>().sharedMaterial = material;
			var drawable = zone.AddComponent<ContourDrawable>();
			drawable.deriv_info.DstMat = material;
			drawable.deriv_info.MetadataFile = metadata;
			drawable.deriv_info.MaskDFSize = new Vector2(Size, Size);
			drawable.deriv_info.GenerateDistanceFields = true;
			// The path joins the game and template names, for example "MiniGame_1_3_square".
			drawable.deriv_info.SrcPath = "MiniGame_" + game + "_" + material.name;
			return zone;
		}
	}
}
