/*
 * Tests ContourDrawable colouring against a small hand-built scene. Each test instance first
 * starts the app in a bare scene through StartupTests.StartInBareScene, which returns the data
 * directory that the save tests search. It then adds a MouseEmulator, a ContourAnalyzisSettings
 * component with its two materials, and a disc template. The helpers advance frames through Host,
 * map zone coordinates (u, v) to screen pixels for pointer strokes, and poll until the worker
 * thread has counted completeness. Three static settings are captured before the constructor
 * changes them and written back in Dispose, so that later tests see the original values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Beldero.Anim;
using Beldero.Utils;
using UnityEngine;
using Xunit;

/// <summary>Colouring a template with ContourDrawable, saving it, its frames and the start-up performance test.</summary>
public class ColouringTests : IDisposable
{
	/// <summary>
	/// The marker colour in the completion and loading tests; it is compared through Near, so small
	/// rounding in the painted pixels still passes.
	/// </summary>
	static readonly Color32 Red = new Color32(220, 30, 30, 255);
	/// <summary>
	/// Field initialisers run before the constructor body, so these hold the statics as they were
	/// before the constructor clears PerformanceMeasured.
	/// </summary>
	readonly bool measured = ContourAnalyzisSettings.PerformanceMeasured;
	readonly float autoResolution = ContourAnalyzisSettings.AutoSpatialResolution, bakingPixels = ContourAnalyzisSettings.MaxBakingPixels;
	readonly string data;
	ContourAnalyzisSettings settings;
	GalleryScene.ZoneTemplate disc;

	public ColouringTests()
	{
		// Cleared so that the start in scene 0 runs the device measurement; the last test reads
		// what that measurement stored in PlayerPrefs.
		ContourAnalyzisSettings.PerformanceMeasured = false;
		data = StartupTests.StartInBareScene(); // scene 0 measures the device
		ContourAnalyzisSettings.PerformanceMeasured = false; // paint at the settings' resolution
		Scene();
	}

	public void Dispose()
	{
		ContourAnalyzisSettings.PerformanceMeasured = measured;
		ContourAnalyzisSettings.AutoSpatialResolution = autoResolution;
		ContourAnalyzisSettings.MaxBakingPixels = bakingPixels;
	}

	// What a colouring scene holds (as GalleryScene builds it): the pointer, the settings and a disc template
	void Scene()
	{
		new GameObject("GUI").AddComponent<MouseEmulator>();
		settings = new GameObject("ContourAnalyzisSettings").AddComponent<ContourAnalyzisSettings>();
		// The baking test later reads the filling and the drawing-zone outline materials that a
		// zone builds, which depend on these two.
		settings.DrawingZoneMaterial = Resources.Load<Material>("MiniGame/Materials/drawingZone");
		settings.FillingAndDrawingMaterial = Resources.Load<Material>("MiniGame/Materials/fillingAndDrawing");
		// The predicate keeps points within sqrt(0.2) ≈ 0.447 of the centre: (0.5, 0.5) gives 0
		// and lies inside, while the corner (0.03, 0.03) gives 2 × 0.47² ≈ 0.442 and lies outside,
		// which is why the tests expect that corner to stay empty.
		disc = new GalleryScene.ZoneTemplate("disc", (u, v) => (u - 0.5f) * (u - 0.5f) + (v - 0.5f) * (v - 0.5f) < 0.2f);
	}

	/// <summary>The disc's zone in a picture at the screen's centre: 240 world units, 225 screen pixels.</summary>
	ContourDrawable Zone(string game = "g")
	{
		// An existing "picture" is reused, so several zones in one test share a parent; the
		// completion test hangs its frame object under that parent.
		var picture = GameObject.Find("picture") ?? new GameObject("picture");
		// The game name becomes part of the saved file name, as in "MiniGame_g_disc.painting"; the
		// loading test passes "other" so that no saved file matches.
		return disc.Drawable(picture.transform, Vector3.zero, game).GetComponent<ContourDrawable>();
	}

	/// <summary>
	/// Uses the same order as the baking test: one frame, then drawing is enabled, then 32 frames,
	/// the point where that test sees the outline's alpha reach 1.
	/// </summary>
	static ContourDrawable Draw(ContourDrawable zone)
	{
		Host.Frame();
		zone.DrawingEnabled = true;
		Host.Frames(32); // fade-in
		return zone;
	}

	/// <summary>A finger stroke through points (u, v) of the zone (0..1), then the count of the painted pixels.</summary>
	static void Stroke(ContourDrawable zone, params float[] uv)
	{
		// uv holds (u, v) pairs, so its length must be even; an odd length makes uv[i + 1] read
		// past the end and throw.
		for (int i = 0; i < uv.Length; i += 2) {
			// Zone coordinates map onto 225 screen pixels around the centre (640, 360). For
			// example, u = 0.1 gives 640 − 0.4 × 225 = 550, and u = −1.5 gives 190, which is the
			// widget's screen x in the stroke test.
			float x = 640f + (uv[i] - 0.5f) * 225f, y = 360f + (uv[i + 1] - 0.5f) * 225f;
			if (i == 0) Host.PointerDown(x, y);
			else Host.PointerMove(x, y);
			Host.Frame();
		}
		Host.Frame(); // the spline paints up to the previous point
		Host.PointerUp();
		Host.Frame();
		// Completeness is waited for only on zones that have a template.
		if (zone.HasTemplate)
			Counted(zone);
	}

	/// <summary>Frames until the worker thread has counted (at most 500 frames, 10 s).</summary>
	static void Counted(ContourDrawable zone)
	{
		// Bounded at 500 iterations of 20 ms of real sleep each, so the worker thread gets real
		// time to count; the loop leaves early once the count is ready.
		for (int i = 0; i < 500 && !zone.CompletenessIsCalculated; i++) {
			Thread.Sleep(20);
			Host.Frame();
		}
		Assert.True(zone.CompletenessIsCalculated);
	}

	static Color32 Pixel(Texture2D tex, float u, float v)
	{
		// The pixel array is read row by row. On a 225-wide texture, (0.5, 0.5) gives index 112 +
		// 112 × 225 = 25312. A u of 1 or more spills into the next row, or past the end of the
		// array.
		return tex.GetPixels32()[(int)(u * tex.width) + (int)(v * tex.height) * tex.width];
	}

	static void Near(Color32 expected, Color32 actual)
	{
		// Sums the absolute RGB differences and ignores alpha: for example, (220, 30, 30) against
		// (222, 29, 31) gives 2 + 1 + 1 = 4, which passes the limit of 6.
		Assert.InRange(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b), 0, 6);
	}

	void PaintAndSave(ContourDrawable zone)
	{
		// AutoWin paints the whole zone; turning drawing off afterwards starts the fade-out, after
		// which the save test expects the "<DrawingZone>" child to be gone.
		Draw(zone).AutoWin();
		Counted(zone);
		zone.DrawingEnabled = false;
		Host.Frames(32); // fade-out, then the save
	}

	/// <summary>
	/// Right after drawing is enabled, the mask is 225 pixels wide, the screen size of the zone;
	/// its green channel is 255 in the centre and 0 in the corner. The outline starts at alpha 0,
	/// is near half after 15 frames and is full after 32 frames. The filling shader samples the
	/// zone's PaintingTexture object itself.
	/// </summary>
	[Fact]
	public void DrawingBakesTheZoneFromTheDistanceFieldsAndFadesIn()
	{
		var zone = Zone();
		Host.Frame();
		zone.DrawingEnabled = true;
		var filling = zone.GetComponent<Renderer>().sharedMaterial;
		var mask = (Texture2D)filling.mainTexture;
		var outline = zone.transform.Find("<DrawingZone>").GetComponent<Renderer>().sharedMaterial;
		var baked = (Texture2D)outline.mainTexture;
		Assert.Equal(225, mask.width);
		Assert.Equal(255, Pixel(mask, 0.5f, 0.5f).g);
		Assert.Equal(0, Pixel(mask, 0.03f, 0.03f).g);
		Assert.Equal(new Color32(255, 255, 255, 255), Pixel(baked, 0.5f, 0.5f)); // _ColorA inside
		Assert.Equal(0, Pixel(baked, 0.03f, 0.03f).a);
		Assert.Equal(0f, outline.color.a);
		Host.Frames(15);
		Assert.InRange(outline.color.a, 0.4f, 0.6f);
		Host.Frames(17);
		Assert.Equal(1f, outline.color.a);
		Assert.Equal("Custom/FillingShader", filling.shader.name);
		Assert.Same(zone.PaintingTexture, filling.GetTexture("_PaintingTex"));
	}

	/// <summary>
	/// The first stroke lies in the corner outside the disc ((0.05, 0.08) gives 0.379 &gt; 0.2).
	/// The second starts at u = −1.5, that is on the widget, and paints nothing even where it later
	/// crosses the disc. Only the last stroke, given just two points, paints a line across the
	/// middle.
	/// </summary>
	[Fact]
	public void AStrokePaintsItsWholePathInsideTheShapeButNotOutsideOrFromAWidget()
	{
		var zone = Draw(Zone());
		var gui = new GameObject("gui").AddComponent<SpriteGUIController>();
		var widget = new GameObject("widget");
		widget.transform.SetParent(gui.transform, false);
		widget.transform.localPosition = new Vector3(-480f, 0f, 0f); // screen (190, 360)
		widget.transform.localScale = new Vector3(80f, 80f, 1f);
		widget.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("UI/Meshes/quad");
		widget.AddComponent<MeshRenderer>();
		widget.AddComponent<SpriteGUIWidget>();

		Stroke(zone, 0.05f, 0.08f, 0.12f, 0.05f); // in the quad's corner, off the disc
		Assert.Equal(0f, zone.Completeness);
		Stroke(zone, -1.5f, 0.5f, 0.3f, 0.5f, 0.7f, 0.5f); // starts on the widget
		Assert.Equal(0f, zone.Completeness);
		Stroke(zone, 0.1f, 0.5f, 0.9f, 0.5f); // two points: the spline fills the line between
		Assert.InRange(zone.Completeness, 0.2f, 0.5f);
	}

	/// <summary>
	/// A sibling named "zone_disc_open" stands for the zone's frame; it must end up tinted with the
	/// zone's average colour. The stroke zig-zags along v = 0.2, 0.35, 0.5, 0.65 and 0.8 between u
	/// = 0.1 and 0.9 to cover the disc. The check after the 600 frames holds only if those frames
	/// span the 10 s delay.
	/// </summary>
	[Fact]
	public void CoveringTheShapeCompletesItAfterTheDelayAndItsColourTintsItsFrames()
	{
		var zone = Zone();
		var frame = new GameObject("zone_disc_open");
		frame.transform.SetParent(zone.transform.parent, false);
		frame.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { color = Color.white };
		settings.MarkerColor = Red;
		settings.DelayBeforeAccept = 10f; // longer than counting takes
		Draw(zone);
		Stroke(zone, 0.1f, 0.2f, 0.9f, 0.2f, 0.9f, 0.35f, 0.1f, 0.35f, 0.1f, 0.5f, 0.9f, 0.5f, 0.9f, 0.65f, 0.1f, 0.65f, 0.1f, 0.8f, 0.9f, 0.8f);
		Assert.True(zone.Completeness > settings.SufficientCompleteness);
		Assert.False(zone.IsComplete); // within DelayBeforeAccept of the last touch
		Host.Frames(600);
		Assert.True(zone.IsComplete);
		Assert.True(zone.NextOnComplete);
		Near(Red, zone.AverageColor);
		Near(zone.AverageColor, frame.GetComponent<Renderer>().sharedMaterial.color);
	}

	/// <summary>
	/// After an AutoWin, an eraser three times wider drawn along the middle must bring completeness
	/// down to between 0.05 and ResetCompletenessAt, and the zone must lose its complete state.
	/// </summary>
	[Fact]
	public void AutoWinCompletesTheZoneAndTheEraserTakesItBack()
	{
		var zone = Draw(Zone());
		zone.AutoWin();
		Counted(zone);
		Assert.True(zone.Completeness > settings.SufficientCompleteness);
		Assert.True(zone.IsComplete);
		settings.MarkerIsEraser = true;
		settings.EraserScale = 3f;
		Stroke(zone, 0.1f, 0.5f, 0.9f, 0.5f);
		Assert.InRange(zone.Completeness, 0.05f, settings.ResetCompletenessAt);
		Assert.False(zone.IsComplete);
	}

	/// <summary>
	/// The painting is saved under TemporaryTextures as
	/// MiniGame_&lt;game&gt;_&lt;template&gt;.painting, and TemporarySaves_MakeFinal moves it to
	/// SavedTextures. A template-free canvas whose SrcPath is "free" saves as
	/// "free_canvas.painting": six floats, then the tile size, then a positive count.
	/// TemporarySaves_Clear empties the temporary folder and leaves only the disc's saved file.
	/// </summary>
	[Fact]
	public void EndingSavesThePaintingThatIsMadeFinalOrClearedAndFreeDrawingSavesItsTiles()
	{
		var zone = Zone();
		PaintAndSave(zone);
		Assert.Null(zone.transform.Find("<DrawingZone>"));
		string temp = Path.Combine(data, "TemporaryTextures"), saved = Path.Combine(data, "SavedTextures");
		Assert.True(File.Exists(Path.Combine(temp, "MiniGame_g_disc.painting")));
		ContourDrawable.TemporarySaves_MakeFinal();
		Assert.Empty(Directory.GetFiles(temp));
		Assert.True(File.Exists(Path.Combine(saved, "MiniGame_g_disc.painting")));

		var free = new GameObject("canvas");
		free.AddComponent<MeshRenderer>();
		var canvas = free.AddComponent<ContourDrawable>();
		canvas.deriv_info.SrcPath = "free";
		Draw(canvas);
		Stroke(canvas, 0.2f, 0.5f, 0.8f, 0.5f);
		using (var file = new BinaryReader(File.OpenRead(Path.Combine(temp, "free_canvas.painting")))) {
			file.ReadBytes(6 * 4); // the canvas' position and scale
			Assert.Equal(settings.TileSize, file.ReadInt32());
			Assert.True(file.ReadInt32() > 0);
		}
		ContourDrawable.TemporarySaves_Clear();
		Assert.Empty(Directory.GetFiles(temp));
		Assert.Single(Directory.GetFiles(saved));
	}

	/// <summary>
	/// Both drawables load at their first frame. The one with a saved file shows that file as its
	/// PaintingTexture (red centre, transparent corner), restores its average colour and disables
	/// itself. The one with no file gets the not-found shader with VECTOR_AA on.
	/// </summary>
	[Fact]
	public void ANewDrawableShowsTheSavedPaintingElseTheNotFoundMaterial()
	{
		settings.MarkerColor = Red;
		var zone = Zone();
		PaintAndSave(zone);
		ContourDrawable.TemporarySaves_MakeFinal();

		var shown = Zone();
		shown.LoadUserDataAtStart = true;
		var missing = Zone("other");
		missing.LoadUserDataAtStart = true;
		Host.Frame();
		Assert.True(shown.LoadedUserData);
		Assert.False(shown.enabled);
		var tex = (Texture2D)shown.GetComponent<Renderer>().sharedMaterial.mainTexture;
		Assert.Same(shown.PaintingTexture, tex);
		Near(Red, Pixel(tex, 0.5f, 0.5f));
		Assert.Equal(0, Pixel(tex, 0.03f, 0.03f).a);
		Assert.Equal(zone.AverageColor, shown.AverageColor);
		var notFound = missing.GetComponent<Renderer>().sharedMaterial;
		Assert.Equal("Custom/UserTexturesNotFound", notFound.shader.name);
		Assert.True(notFound.IsKeywordEnabled("VECTOR_AA"));
	}

	/// <summary>
	/// With replacer index 0, one frame puts the first DstFrames texture on the renderer, tinted
	/// with AverageColor, and disables the replacer. An event with index −1 brings back the zone's
	/// own texture.
	/// </summary>
	[Fact]
	public void FrameAnimationSwapsFrameMaterialsTintedWithTheAverageColour()
	{
		var zone = Zone();
		var rndr = zone.GetComponent<Renderer>();
		var own = rndr.sharedMaterial.mainTexture;
		var frame = new Material(Shader.Find("Unlit/Transparent")) { color = Color.white, mainTexture = new Texture2D(4, 4) };
		zone.deriv_info.DstFrames.Add(frame);
		var replacer = zone.gameObject.AddComponent<BnAnimReplaceTextures>();
		zone.gameObject.AddComponent<ContourFrameAnim>();
		zone.AverageColor = Red;
		replacer.activeTextureIndex = 0;
		Host.Frame();
		Assert.Same(frame.mainTexture, rndr.sharedMaterial.mainTexture);
		Near(Red, rndr.sharedMaterial.color);
		Assert.False(replacer.enabled);
		replacer.AE_ReplaceTexture(-1); // the animation event
		Assert.Same(own, rndr.sharedMaterial.mainTexture);
	}

	/// <summary>
	/// With no replacer, ContourFrameAnim reacts to the broadcast "AE_ReplaceTexture" event for its
	/// own object. Once it is destroyed, the next frame restores the own texture, and later
	/// broadcasts change nothing.
	/// </summary>
	[Fact]
	public void FrameAnimationWithoutAReplacerTakesTheEventAndARemovedOneNoLonger()
	{
		var zone = Zone();
		var rndr = zone.GetComponent<Renderer>();
		var own = rndr.sharedMaterial.mainTexture;
		var frame = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = new Texture2D(4, 4) };
		zone.deriv_info.DstFrames.Add(frame);
		var anim = zone.gameObject.AddComponent<ContourFrameAnim>();
		Host.Frame();
		Messenger.Broadcast<int, GameObject>("AE_ReplaceTexture", 0, zone.gameObject);
		Assert.Same(frame.mainTexture, rndr.sharedMaterial.mainTexture);
		UnityEngine.Object.Destroy(anim);
		Host.Frame();
		Assert.Same(own, rndr.sharedMaterial.mainTexture);
		Messenger.Broadcast<int, GameObject>("AE_ReplaceTexture", 0, zone.gameObject);
		Assert.Same(own, rndr.sharedMaterial.mainTexture);
	}

	/// <summary>
	/// Metadata written to a stream and read back through a TextAsset keeps every field. The 2 × 3
	/// RefMap has six pixels, so index 5 is the last one. MustBeRebuilt is true before any
	/// UpdateSettings call, after a change of DashScale, when its second argument is true, and when
	/// the stored source write time differs from the file's.
	/// </summary>
	[Fact]
	public void MetadataRoundTripsAndTheDataHolderFollowsTheSettings()
	{
		var meta = new ContourMetadata { TotalWeight = 7, TotalCount = 5, AverageRadius = 0.25f };
		meta.RefMap = new ContourRefMap(new Pixmap<int>(2, 3));
		meta.RefMap.pixels[5] = 4 | ContourRefMap.BIT_NB0;
		meta.Points = new List<ContourPoint> { new ContourPoint(1, 2, 3) };
		meta.PaintPaths = new List<PaintPath> { new PaintPath(new List<Vector2> { new Vector2(0.1f, 0.9f) }, true) };
		var stream = new MemoryStream();
		meta.Write(new BinaryWriter(stream));
		var back = new ContourDerivativeInfo { MetadataFile = new TextAsset(stream.ToArray()) }.Metadata;
		Assert.Equal(new object[] { 7, 5, 0.25f, 2, 3 }, new object[] { back.TotalWeight, back.TotalCount, back.AverageRadius, back.RefMap.w, back.RefMap.h });
		Assert.Equal(meta.RefMap.pixels, back.RefMap.pixels);
		Assert.Equal(new[] { 1, 2, 3 }, new[] { back.Points[0].x, back.Points[0].y, back.Points[0].weight });
		Assert.True(back.PaintPaths[0].looped);
		Assert.Equal(meta.PaintPaths[0].Points, back.PaintPaths[0].Points);

		var zone = Zone();
		var info = zone.deriv_info;
		var mat = new Material(Shader.Find("Unlit/Transparent"));
		info.SetVectorKeyword(mat);
		Assert.True(mat.IsKeywordEnabled("VECTOR_ON") && !mat.IsKeywordEnabled("VECTOR_OFF"));
		ContourDerivativeInfo.SetVectorKeyword(mat, false);
		Assert.True(!mat.IsKeywordEnabled("VECTOR_ON") && mat.IsKeywordEnabled("VECTOR_OFF"));

		Assert.True(info.MustBeRebuilt(settings, false)); // never built
		info.UpdateSettings(zone, settings);
		Assert.False(info.MustBeRebuilt(settings, false));
		settings.DashScale = 2f;
		Assert.True(info.MustBeRebuilt(settings, false));
		info.UpdateSettings(zone, settings);
		Assert.False(info.MustBeRebuilt(settings, false));
		Assert.True(info.MustBeRebuilt(settings, true));
		info.UpdateSettings(zone, settings);
		// the source file's write time as the editor stored it at the build; the file has changed since
		typeof(TextureAssetInfo).GetField("_last_modified", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(info.SrcTexInfo, "2014-02-28T10:00:00");
		Assert.True(info.MustBeRebuilt(settings, false));
	}

	[Fact]
	public void ThePerformanceTestMeasuresOncePerInstallAndLoadsTheNextScene()
	{
		// the start measured in scene 0, stored the measures and loaded the gallery
		Assert.Equal("CPU:RGBA", PlayerPrefs.GetString("PaintingTest:Mode"));
		float stored = PlayerPrefs.GetFloat("PaintingTest:MBR");
		Assert.True(stored > 0f && PlayerPrefs.GetFloat("PaintingTest:ASR") >= 1f);

		// the next start takes the stored measures
		ContourAnalyzisSettings.PerformanceMeasured = false;
		// Zeroed so that the equality check below can only pass if the start loaded the value
		// stored in PlayerPrefs.
		ContourAnalyzisSettings.MaxBakingPixels = 0f;
		// Passing the same data directory makes this start follow the measured one.
		StartupTests.Start(data: data);
		Assert.True(ContourAnalyzisSettings.PerformanceMeasured);
		Assert.NotNull(GameObject.Find("MainSceneObject"));
		Assert.Equal(stored, ContourAnalyzisSettings.MaxBakingPixels);
	}
}
