/*
 * Exercises the tile-based canvas painter, brush shapes, pixmap byte formats, resampling, markers
 * and screenshot saving through their public calls. Most tests first start the app with
 * StartupTests.Start. Painter then builds a CPU painter with 16-pixel tiles, and Pixel reads
 * canvas pixels back across tiles by using their one-pixel overlap. Painting tests run Begin,
 * several Paint calls and End, then check tile pixmaps, tile counts and textures.
 */
using System.IO;
using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

/// <summary>The painting engine through its public calls.</summary>
public class PaintingTests
{
	static readonly Color32 Red = new Color32(200, 30, 40, 255);

	/// <summary>
	/// A null brush texture gives a round brush, as BrushesAreResizedAndTinted checks. With
	/// TileSize 16 and the one-pixel overlap, each tile starts 15 canvas pixels after the previous
	/// one.
	/// </summary>
	static CanvasPainter_CPU Painter(int size, Color32 color)
	{
		StartupTests.Start();
		var painter = new CanvasPainter_CPU();
		painter.TileSize = 16;
		painter.Parent = new GameObject("canvas").transform;
		painter.Brush = new CanvasPainterBrush((Texture)null, size, color);
		return painter;
	}

	/// <summary>The pixel (x, y) of the canvas: tiles overlap by one pixel.</summary>
	static Color32 Pixel(CanvasPainter painter, int x, int y)
	{
		// Tile (tx, ty) starts at canvas pixel (tx*15, ty*15). For x = 20 only tile 1 matches, at
		// local column 5. For x = 15, tile 0 (column 15) and tile 1 (column 0) both match, and
		// FirstOrDefault takes whichever comes first; the overlap assertion in the first test
		// expects them to agree.
		int step = painter.TileSize - 1;
		var tile = painter.Tiles.Values.FirstOrDefault(t => x - t.tx * step >= 0 && y - t.ty * step >= 0 && x - t.tx * step < t.size && y - t.ty * step < t.size);
		// A point with no covering tile reads as default Color32, alpha 0, so unpainted canvas
		// counts as transparent.
		return tile == null ? new Color32() : tile.pixmap[x - tile.tx * step, y - tile.ty * step];
	}

	[Fact]
	public void AStrokePaintsItsTilesAndTheEraserClearsWithoutNewTiles()
	{
		// Dabs of a size-6 brush every 2 pixels from x = 10 to 50 leave no gap on row 20.
		var painter = Painter(6, Red);
		painter.Begin();
		for (int x = 10; x <= 50; x += 2)
			painter.Paint(x, 20);
		painter.End();
		// Range(10, 41) covers x = 10 through 50.
		Assert.All(Enumerable.Range(10, 41), x => Assert.True(Pixel(painter, x, 20).SameAs(Red)));
		Assert.Equal(0, Pixel(painter, 30, 40).a);
		// Both reads are canvas pixel (15, 20): tile row 1 starts at y = 15, and local row 5 lands
		// on the stroke.
		Assert.True(painter.Tiles[new Vector2i(0, 1)].pixmap[15, 5].SameAs(painter.Tiles[new Vector2i(1, 1)].pixmap[0, 5]));
		var tile = painter.Tiles.Values.First();
		// Only the first count entries of pixels are compared with what the front texture holds.
		Assert.Equal(tile.pixmap.pixels.Take(tile.pixmap.count), tile.texture_front_2d.GetPixels32());
		int tiles = painter.Tiles.Count;

		painter.EraserMode = true;
		painter.Begin();
		// Row 60 is far from every painted tile, so this dab checks that the eraser never creates
		// tiles.
		painter.Paint(30, 20);
		painter.Paint(30, 60);
		painter.End();
		Assert.Equal(0, Pixel(painter, 30, 20).a);
		// x = 12 is 18 pixels from the erased dab at 30, beyond a size-6 brush, so it stays
		// opaque.
		Assert.Equal(255, Pixel(painter, 12, 20).a);
		Assert.Equal(tiles, painter.Tiles.Count);

		painter.EraserMode = false;
		// Only tile (5, 5) may be created. The point (200, 200) falls in tile 13 and is refused.
		// The point (82, 82) falls in tile 5 at local 7, and its dab spans 79..85, inside that
		// tile, so exactly one tile is added.
		painter.AllowedTiles = new System.Collections.Generic.Dictionary<Vector2i, bool> { { new Vector2i(5, 5), true } };
		painter.Begin();
		painter.Paint(200, 200);
		painter.Paint(82, 82);
		painter.End();
		Assert.Equal(tiles + 1, painter.Tiles.Count);
	}

	[Fact]
	public void BrushesAreResizedAndTinted()
	{
		StartupTests.Start();
		var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
		tex.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray());
		var brush = new CanvasPainterBrush(tex, 8, new Color32(0, 255, 0, 128));
		// The 4x4 texture is scaled to the brush size of 8, and every pixel takes the tint,
		// including alpha 128.
		Assert.Equal(8, brush.CachedPixmap.w);
		Assert.All(brush.CachedPixmap.pixels.Take(64), c => Assert.True(c.SameAs(new Color32(0, 255, 0, 128))));
		var round = new CanvasPainterBrush((Texture)null, 6, Red);
		Assert.True(round.CachedPixmap[3, 3].a > 0 && round.CachedPixmap[0, 0].a == 0);
		var half = new Texture2D(4, 4, TextureFormat.RGBA32, false); // another shape at the same size
		// Columns 0 and 1 of each row are opaque and columns 2 and 3 are clear. At size 8 this
		// becomes opaque columns 0..3 and clear columns 4..7.
		half.SetPixels32(Enumerable.Range(0, 16).Select(i => new Color32(255, 255, 255, (byte)(i % 4 < 2 ? 255 : 0))).ToArray());
		// Size and colour are unchanged, so the assertions show that Set rebuilds CachedPixmap
		// from the new texture.
		brush.Set(half, 8, new Color32(0, 255, 0, 128));
		Assert.Equal(0, brush.CachedPixmap[7, 4].a);
		Assert.Equal(128, brush.CachedPixmap[0, 4].a);
	}

	[Fact]
	public void TheGpuTileRedrawQuadLiesOnItsTileWhereverTheCanvasStands()
	{
		StartupTests.Start();
		var painter = new CanvasPainter_GPU();
		painter.TileSize = 16;
		painter.Parent = new GameObject("canvas").transform;
		// Moving the parent checks that the redraw quad follows the tile wherever the canvas
		// stands, not only at the origin.
		painter.Parent.position = new Vector3(300f, 200f, 0f);
		painter.Brush = new CanvasPainterBrush((Texture)null, 6, Red);
		painter.Begin();
		painter.Paint(6, 6);
		painter.End();
		Host.Frame();
		// The quad is a private static field of TexturePainter, read by reflection after a frame
		// has let the redraw run.
		var quad = (Mesh)typeof(TexturePainter).GetField("mesh", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		var tile = painter.Tiles[new Vector2i(0, 0)].mesh.bounds;
		// Vertex 0 and vertex 2 must lie within one unit of the tile mesh's bounds min and max.
		Assert.InRange((quad.vertices[0] - tile.min).magnitude, 0f, 1f);
		Assert.InRange((quad.vertices[2] - tile.max).magnitude, 0f, 1f);
	}

	[Fact]
	public void TileBytesRoundTripInBothFormats()
	{
		var painter = Painter(9, new Color32(10, 200, 90, 180));
		painter.Begin();
		painter.Paint(6, 6);
		painter.End();
		var pixmap = painter.Tiles[new Vector2i(0, 0)].pixmap;
		var back = new Pixmap<Color32>(16, 16);
		back.FromBytes(pixmap.ToBytes(), 0, TextureFormat.RGBA32);
		Assert.Equal(pixmap.pixels.Take(256), back.pixels.Take(256));
		var dithered = pixmap.Copy();
		// Dithering a copy to the RGBA4444 palette first means the 16-bit bytes must read back as
		// the same Color32 values.
		dithered.FloydSteinberg(Color32Palette.RGBA4444);
		var tex = new Texture2D(16, 16, TextureFormat.RGBA4444, false);
		tex.LoadRawTextureData(dithered.ToBytes(TextureFormat.RGBA4444));
		Assert.Equal(dithered.pixels.Take(256), tex.GetPixels32());
	}

	[Fact]
	public void ResamplingKeepsTheAverageColour()
	{
		var pm = new Pixmap<Color32>(40, 30);
		for (int y = 0; y < 30; y++)
			for (int x = 0; x < 40; x++)
				pm[x, y] = new Color32((byte)(x * 6), (byte)(y * 8), (byte)(x * y % 256), (byte)(x < 20 ? 255 : 100));
		double average = Average(pm);
		Pixmap<Color32> a = null, b = null;
		foreach (var f in new[] { 2f, 0.5f }) {
			Assert.InRange(Average(PixmapColorMagicResampler.Resample(pm, f)) - average, -1, 1);
			Assert.InRange(Average(PixmapColorMagicResampler.Resample(pm, f, 1 / f)) - average, -1, 1);
			// The buffers a and b start null and are passed by ref on both passes; the width
			// checks 40*2 = 80, then 40*0.5 = 20.
			var lite = MagicKernelLite.ResampleConservative(pm, f, f, ref a, ref b);
			Assert.Equal((int)(40 * f), lite.w);
			Assert.InRange(Average(lite) - average, -1, 1);
		}
	}

	static double Average(Pixmap<Color32> pm)
	{
		// This is the mean of all four channels over all pixels, so the ±1 tolerance above is one
		// 8-bit step.
		return Enumerable.Range(0, pm.count).Average(i => pm.pixels[i].r + pm.pixels[i].g + pm.pixels[i].b + pm.pixels[i].a) / 4;
	}

	[Fact]
	public void MarkersBuildTheirMeshes()
	{
		StartupTests.Start();
		var trail = new GameObject("trail").AddComponent<MarkerTrail>();
		// A frame passes before segments are added, and Rebuild then builds four vertices per
		// segment.
		Host.Frame();
		trail.AddSegment(new Vector3(0, 0, 5), 1f);
		trail.AddSegment(new Vector3(1, 0, 0), 1f);
		trail.Rebuild();
		Assert.Equal(trail.segments.Count * 4, trail.GetComponent<MeshFilter>().mesh.vertices.Length);
		var marker = new GameObject("multi").AddComponent<MulticolorMarker>();
		var spot = marker.AddSpot(new Vector3(1, 1, 0), 0.5f, new Color32(255, 0, 0, 255));
		marker.AddSpot(new Vector3(3, 1, 0), 0.5f);
		// After the red spot is removed, the mesh must be rebuilt around the one remaining spot,
		// so its bounds centre on (3, 1, 0).
		marker.RemoveSpot(spot);
		var mesh = marker.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(1, marker.SpotsCount);
		Assert.Equal(new Vector3(3, 1, 0), mesh.bounds.center);
	}

	[Fact]
	public void AScreenshotIsSavedAsAPngOfTheScreen()
	{
		var data = StartupTests.Start();
		var shot = Camera.main.gameObject.AddComponent<Screenshotter>();
		Host.Frame();
		shot.GrabFrame("Screenshots/", true);
		Host.Frame();
		// Encoding finishes over later frames, so the loop polls up to 600 frames with 5 ms sleeps
		// until the state is inactive.
		for (int i = 0; i < 600 && Screenshotter.ScreenshotEncodingState != Screenshotter.EncodingState.inactive; i++) {
			Host.Frame();
			System.Threading.Thread.Sleep(5);
		}
		// Single also asserts that exactly one file was written in the fresh data folder.
		var file = Directory.GetFiles(Path.Combine(data, "Screenshots")).Single();
		var png = Hjg.Pngcs.FileHelper.CreatePngReader(file);
		Assert.Equal(Screen.width, png.ImgInfo.Cols);
		Assert.Equal(Screen.height, png.ImgInfo.Rows);
		png.End();
	}
}
