/*
 * Measures how fast this device paints and bakes on the CPU, turns the timings into
 * ContourAnalyzisSettings.AutoSpatialResolution and MaxBakingPixels, then loads scene levelLoad in
 * every case. With TestOncePerInstall, results from an earlier run are read back from PlayerPrefs
 * and the tests are skipped. Otherwise, if nothing has been measured yet and a settings instance
 * exists, TestPainting and then TestBaking run once, and their results are stored. TestPainting
 * draws a straight horizontal stroke with a new CanvasPainter_CPU for each run. Paint carries
 * paint_length, last_paint_pos and the brush collection from one point to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Beldero.Utils;
using Debug = UnityEngine.Debug;

public class PaintingPerformanceTest : MonoBehaviour {


    public int PaintingRepeats = 5;
    public int PaintingBrushID = 0;
    public float PaintingTargetTime = 0.02f;
    public float PaintingBrushSize = 0.1f;
    public float PaintingDrawLength = 1;
    public int BakingRepeats = 1;
    public float BakingMaxTime = 0.5f;
    public Vector2 BakingSize = new Vector2(256, 256);
    public int BakingDerivSize = 64;
    public bool BakingSizeRelative = false;
    public float BakingAntialiasScale = 1;

    public bool TestOncePerInstall;
    public int levelLoad;
    
    private int ScreenSize;
    private CanvasPainter_CPU painter;
    private CanvasBrushPreset brush_preset;
    private CanvasBrushPreset.DrawableBrushCollection dbc;
    private Vector2 last_paint_pos = Vector2.zero;
    private float paint_length;
    private float stroke_length;
    private Stopwatch stopwatch;


    void Start() {
        if(TestOncePerInstall) {
            string mode = PlayerPrefs.GetString("PaintingTest:Mode");
            // Cached values are used only when the stored mode matches the one written after a
            // measurement below.
            if(mode == "CPU:RGBA") {
                ContourAnalyzisSettings.AutoSpatialResolution = 
                    PlayerPrefs.GetFloat("PaintingTest:ASR");
                ContourAnalyzisSettings.MaxBakingPixels = 
                    PlayerPrefs.GetFloat("PaintingTest:MBR");
                ContourAnalyzisSettings.PerformanceMeasured = true;
                
                Debug.Log("PaintingTest:ASR = " + ContourAnalyzisSettings.AutoSpatialResolution);
                Debug.Log("PaintingTest:MBR = " + ContourAnalyzisSettings.MaxBakingPixels);
            }
        }
           
        if(!ContourAnalyzisSettings.PerformanceMeasured) {
            ContourAnalyzisSettings cas = ContourAnalyzisSettings.Instance;
            if(cas != null) {

                // The larger screen dimension, in pixels, scales brush size and stroke length; it
                // and the stopwatch must be set before the tests run.
                ScreenSize = Mathf.Max(Screen.width, Screen.height);
                stopwatch = new Stopwatch();
                
                TestPainting();
                TestBaking();
                
                Debug.Log("AutoSpatialResolution = " + ContourAnalyzisSettings.AutoSpatialResolution);
                Debug.Log("MaxBakingPixels = " + ContourAnalyzisSettings.MaxBakingPixels);

                ContourAnalyzisSettings.PerformanceMeasured = true;

                if(TestOncePerInstall) {
                    PlayerPrefs.SetFloat("PaintingTest:ASR", 
                                         ContourAnalyzisSettings.AutoSpatialResolution);
                    PlayerPrefs.SetFloat("PaintingTest:MBR", 
                                         ContourAnalyzisSettings.MaxBakingPixels);
                    PlayerPrefs.SetString("PaintingTest:Mode", "CPU:RGBA");
                    PlayerPrefs.Save();
                }
            }
        }

        Application.LoadLevel(levelLoad);
    }

    void TestBaking() {
        if(BakingRepeats <= 0) return;

        Vector2 size = BakingSize;
        if(BakingSizeRelative) {
            // A relative size is a fraction of the screen; e.g. (0.5, 0.5) on 1920×1080 gives
            // 960×540, i.e. 518,400 pixels.
            size = Vector2.Scale(size, 
                                 new Vector2(Screen.width, Screen.height));
        }
        int pixels_count = (int)size.x * (int)size.y;

        Color32[] dcolors = new Color32[BakingDerivSize * BakingDerivSize];
        for(int i = 0; i < dcolors.Length; ++i) {
            dcolors[i] = UnityEngine.Random.ColorHSV();
        }
        Texture2D dtex = new Texture2D(BakingDerivSize, BakingDerivSize, TextureFormat.RGBA32, false);
        dtex.SetPixels32(dcolors);
        dtex.Apply(false);

        int repeats = Mathf.Max(1, BakingRepeats);
        float time = 0;
        float total_time = 0;
        for(int i = 0; i < repeats; ++i) {
            time = TestBaking(size, dtex, BakingAntialiasScale);
            total_time += time;
        }

        // Total milliseconds divided by repeats × 1000 gives the average seconds per bake.
        float mss = total_time / (BakingRepeats * 1000.0f);
        
        Debug.Log("Baking total: " + total_time);

        // Pixels per second times the allowed seconds; e.g. 65,536 pixels averaging 0.1 s with
        // BakingMaxTime 0.5 gives 327,680.
        ContourAnalyzisSettings.MaxBakingPixels = pixels_count / mss * BakingMaxTime;

        UnityEngine.Object.Destroy(dtex);
    }

    float TestBaking(Vector2 final_size, 
                    Texture deriv_tex,
                    float aa_scale) {
        // The buffers start as null on every run, so each timed bake includes creating them.
        Pixmap<Color32> aa_pixmap = null;
        Dictionary<Vector2i, bool> aa_sigmaMasks = null;
        Texture2D aa_texture = null;
        Texture2D aa_cosSinMask = null;
        Vector2 aa_size = final_size * aa_scale;

        stopwatch.Reset();
        stopwatch.Start();

        ContourDrawable.BakeTextures(
            string.Empty,
            (Vector2i)final_size,
            deriv_tex,
            aa_size,
            ref aa_pixmap,
            ref aa_sigmaMasks,
            ref aa_texture,
            ref aa_cosSinMask
        );

        stopwatch.Stop();

        // Textures returned by the bake are destroyed so that repeated runs do not pile them up.
        UnityEngine.Object.Destroy(aa_texture);
        UnityEngine.Object.Destroy(aa_cosSinMask);

        return (float)stopwatch.Elapsed.TotalMilliseconds;
    }


    void TestPainting() {
        if(PaintingRepeats <= 0) return;
        
        ContourAnalyzisSettings cas = ContourAnalyzisSettings.Instance;
        // An out-of-range PaintingBrushID is clamped to a valid preset index.
        brush_preset = cas.BrushPresets[Mathf.Clamp(PaintingBrushID, 0, cas.BrushPresets.Length - 1)];
        dbc = new CanvasBrushPreset.DrawableBrushCollection(brush_preset.textures);
        // Brush size and stroke length are in pixels; e.g. 0.1 × 1920 × scale 1 gives a 192-pixel
        // brush, and PaintingDrawLength 1 gives a 1920-point stroke.
        float brush_size = PaintingBrushSize * ScreenSize * brush_preset.scale;
        int test_length = (int)(PaintingDrawLength * ScreenSize);

        int tiles_count = 0;
        int repeats = Mathf.Max(1, PaintingRepeats);
        int time;
        int total_time = 0;

        // Warm-up stroke; its time is not counted.
        time = TestPainting(cas, brush_size, test_length, out tiles_count);
        
        for(int i = 0; i < repeats; ++i) {
            time = TestPainting(cas, brush_size, test_length, out tiles_count);
            total_time += time;
        }

        dbc.Clear();
        dbc = null;
        brush_preset = null;
        
        float mss = total_time / (PaintingRepeats * 1000.0f);
        
        Debug.Log("Painting total: " + total_time);

        // Ratio of measured to target stroke time, floored at 1; e.g. 0.05 s against 0.02 s gives
        // 2.5, and any stroke faster than the target gives 1.
        ContourAnalyzisSettings.AutoSpatialResolution = Mathf.Max(1, mss / PaintingTargetTime);
    }

    int TestPainting(ContourAnalyzisSettings cas, float size, int L, out int tile_count) {
        // A new painter for each run means no tiles carry over between timings.
        painter = new CanvasPainter_CPU();
        painter.BackgroundColor = Color.white;
        painter.TileSize = cas.TileSize;
        painter.Parent = transform;
        painter.CanvasMaterial = CanvasPainter.DefaultCanvasMaterial().MarkGC();
        painter.CanvasMaterial.renderQueue = ContourDrawable.RenderQueue_Painter;
        dbc.Update(size, Color.black);

        stopwatch.Reset();
        stopwatch.Start();

        painter.Begin();
        {
            bool first_point = true;
            // One paint call per pixel along y = 0; only the first is marked as the start of the
            // stroke.
            for(int i = 0; i < L; ++i) {
                Paint((Vector2i)new Vector2(i, 0), first_point);
                first_point = false;
            }
        }
        painter.End();

        stopwatch.Stop();

        tile_count = painter.Tiles.Count;

        painter.Dispose();
        painter = null;

        // Whole milliseconds, truncated.
        return (int)stopwatch.ElapsedMilliseconds;
    }

    void Paint(Vector2i p, bool first_point) {
        int x = p.x;
        int y = p.y;

        CanvasPainterBrush current_brush = dbc.current_brush;

        if(first_point) {
            paint_length = 0;
            painter.Brush = current_brush;
        } else {
            Vector2 dir = ((Vector2)p - last_paint_pos);
            stroke_length += dir.magnitude;
            paint_length += dir.magnitude;
            // Spacing between brush changes; e.g. interval 0.25 with brush size 40 means one every
            // 10 pixels, since the points here are 1 pixel apart.
            float step_paint_length = brush_preset.interval * current_brush.BrushSize;

            if(paint_length >= step_paint_length) {
                paint_length = 0;

                int current_id = dbc.current_id;
                int step = 1;
                int brushes_count = dbc.brushes.Length;
                if(brush_preset.random) {
                    // Random.Range with int arguments excludes the upper bound, so the step is 1
                    // to brushes_count - 1 and never lands on the same brush when more than one
                    // exists.
                    step = UnityEngine.Random.Range(1, brushes_count);
                }
                dbc.current_id = (current_id + step) % brushes_count;

                painter.Brush = dbc.current_brush;
            } else {
                // Between steps the painter still receives the point, but with a null brush.
                painter.Brush = null;
            }
        }

        last_paint_pos = (Vector2)p;
        painter.Paint(x, y);
    }
}
