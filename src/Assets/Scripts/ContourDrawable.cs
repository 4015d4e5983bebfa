/*
 * Lets the user paint over a contour zone, or freely over the screen area when no template
 * material exists, and measures how much of the contour has been covered. Setting DrawingEnabled
 * runs InitDrawing, which resets state and sizes the canvas; the lazy properties then build the
 * materials, baked mask textures, canvas transform and CPU tile painter in dependency order on
 * first access. Each frame Update fades the zone in or out and calls PaintNow, which smooths the
 * pointer path in TrajectorySmoother and stamps brushes through Paint into the painter's tiles.
 * When a stroke ends, StartProcessingThread hands a snapshot of the tiles to a thread-pool worker
 * that copies them into PaintingPixmap and sums coverage, and Update reads the result back through
 * ProcessingState. Once faded out, the zone objects are destroyed and a template painting is
 * written to the temporary save folder; TemporarySaves_MakeFinal moves it to the final folder that
 * LoadUserPainting reads.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Beldero;
using Beldero.Utils;

/// <summary>
/// Управляет рисованием контуров
/// </summary>
public class ContourDrawable : MonoBehaviour
{
    /// <summary>
    /// Painter tiles use a queue one higher than the drawing zone, so the painted tiles render
    /// after the zone material.
    /// </summary>
    public const int RenderQueue_DrawingZone = ( 1000 + 4000 );
    public const int RenderQueue_Painter = RenderQueue_DrawingZone + 1;
    
	/// <summary>
	/// SaveUserPainting writes only under the temporary folder, while LoadUserPainting reads only
	/// from the final folder; TemporarySaves_MakeFinal moves files from one to the other.
	/// </summary>
	const string SavePath_Temporary = "TemporaryTextures";
    const string SavePath_Final = "SavedTextures";
	const bool use_high_compression = false;
    
    /// <summary>
    /// Метаданные для этого контура
    /// </summary>
    public ContourDerivativeInfo deriv_info;

    /// <summary>
    /// Set when a press begins over a GUI widget; while it is true PaintNow zeroes the paint mode,
    /// so a stroke that starts on the GUI never paints. It is re-evaluated on every new press.
    /// </summary>
    bool startedOnWidget;

    public bool AutoDraw;

    /// <summary>
    /// Filled by BakeTextures with every tile coordinate of the canvas grid. The painter copies
    /// this reference when it is created, so it sees only the dictionary that existed at that
    /// moment.
    /// </summary>
    Dictionary<Vector2i, bool> AllowedTiles;
    /// <summary>
    /// Tiles known to hold paint. It is loaded from a save, replaced by the worker's result,
    /// written back on save and used to limit which tiles are seeded from the pixmap.
    /// </summary>
    Dictionary<Vector2i, bool> NonemptyTiles;

    /// <summary>
    /// Lets Update capture CameraSize and CameraDiff only once per drawing session; Reset clears
    /// it.
    /// </summary>
    bool CameraSizeInitialized;
    /// <summary>
    /// Set after a save is loaded; the next Update that paints clears it and zeroes ContourCount
    /// and ContourWeight.
    /// </summary>
    bool WasLoadedFromSave;

    /// <summary>
    /// When true, the saved user painting is loaded at start
    /// </summary>
    public bool LoadUserDataAtStart;
    /// <summary>
    /// Save tiles under a shared global path instead of a per-source one
    /// </summary>
    public bool SaveTilesGlobal;

    /// <summary>
    /// Position of the previous dab passed to Paint, used to measure how far the brush has moved.
    /// </summary>
    Vector2 last_paint_pos;
    /// <summary>
    /// Distance travelled since the brush last changed; once it reaches the preset interval the
    /// next brush in the collection is used.
    /// </summary>
    float paint_length;

    public Material DebugTilesMaterial;

    /// <summary>
    /// Guards UpdatePaintingTexture against reentry, because the PaintingPixmap and
    /// PaintingMaterial getters call it while they are being built.
    /// </summary>
    bool UpdatePaintingTexture_RecursionLock;

    /// <summary>
    /// Spatial resolution multiplier
    /// </summary>
    public float SpatialResolution = 1f;

    /// <summary>
    /// Актуальное разрешение - множитель от настроек, автоматический и заданный через SpatialResolution
    /// </summary>
    float _FinalSpatialResolution = -1f;

    /// <summary>
    /// When set, AssignAverageColor also tints sibling objects whose names start with this object's
    /// name and an underscore.
    /// </summary>
    public bool RecolorSubstituteFrames = true;
    /// <summary>
    /// Multiplied with the settings' SaveScale and the spatial resolution to pick the saved image
    /// scale, which is then capped at 1.
    /// </summary>
    public float SaveScale = 1f;
    /// <summary>
    /// Scales the filling alpha during fades and the strength of the mask colour blended into the
    /// saved painting; at zero the mask blend on save is skipped.
    /// </summary>
    public float FillingAlphaMax = 1f;

    /// <summary>
    /// Offset in canvas pixels between the tile grid and PaintingPixmap. It is used consistently in
    /// the canvas transform, in tile blits, in AutoWin and in the worker's tile placement.
    /// </summary>
    Vector2 canvas_offset = Vector2.one;
    
    /// <summary>
    /// Resolution multiplier, calculated on first access
    /// </summary>
    public float FinalSpatialResolution {
        // Computed once, while the cached value is still zero or negative; later reads return the
        // cached value. The formula depends on whether a performance measurement exists, and the
        // result is clamped to the settings' min and max.
        get {
            
            if (_FinalSpatialResolution <= 0) {
                var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
                if (ContourAnalyzisSettings.PerformanceMeasured) {
                    _FinalSpatialResolution = CalcSpatialResolution_Auto(s);
                }
                else {
                    _FinalSpatialResolution = CalcSpatialResolution_Old(s);
                }
                _FinalSpatialResolution = Mathf.Clamp(_FinalSpatialResolution, s.SpatialResolutionMin, s.SpatialResolutionMax);
            }

            return _FinalSpatialResolution;
        }
    }

    /// <summary>
    /// Each canvas pixel then covers this many screen pixels. The zone's screen-pixel area is
    /// compared with the pixel budget. For example, a 2000x1000 zone against a 1,000,000 budget
    /// gives a score of 2; with an auto resolution of 1.5 the larger value, 2, is multiplied by
    /// SpatialResolution.
    /// </summary>
    private float CalcSpatialResolution_Auto(ContourAnalyzisSettings cas) {
        float auto_res = ContourAnalyzisSettings.AutoSpatialResolution;
        
        float max_pixels = ContourAnalyzisSettings.MaxBakingPixels;
        // A zero or negative budget falls back to the pixel count of the whole screen.
        if (max_pixels <= 0) {
            max_pixels = Screen.width * Screen.height;
        }

        int szi_w, szi_h;
        float szf_w, szf_h;
        // Uses the default spatial resolution of 1, so the size comes out in screen pixels.
        CalcRequiredTextureSize(out szi_w, out szi_h, out szf_w, out szf_h);
        float px1 = szi_w * szi_h;

        float score = Mathf.Max(1f, px1 / max_pixels);

        return SpatialResolution * Mathf.Max(auto_res, score);
    }

    /// <summary>
    /// Starts from the product of the component's and the settings' multipliers. It is divided by
    /// the ratio of configured to device pixels per centimetre, but only when that ratio is below
    /// 1. For example, 40 against 80 gives 0.5, which doubles the value; a configured density at or
    /// above the device's leaves it unchanged.
    /// </summary>
    private float CalcSpatialResolution_Old(ContourAnalyzisSettings cas) {
        float spatial_res = SpatialResolution * cas.SpatialResolution;
        
        float pixels_per_cm = cas.PixelsPerCm;
        // An override is used when it is zero or more; an effective density of zero then skips the
        // adjustment because of the check below.
        if (deriv_info.PixelsPerCmOverride >= 0f) {
            pixels_per_cm = deriv_info.PixelsPerCmOverride;
        }
        if (pixels_per_cm > 0) {
            float pixels_ratio = pixels_per_cm / PlatformUtils.PixelsPerCm;
            spatial_res /= Mathf.Min(pixels_ratio, 1f);
        }

        return spatial_res;
    }

    /// <summary>
    /// [0;1]
    /// </summary>
    public float Completeness { get; set; }
    
    public bool IsComplete { get; set; }
    public bool CompletenessIsCalculated { get; private set; }
    public bool NextOnComplete { get; private set; }
    
    /// <summary>
    /// Множитель прозрачности, выставляющийся скриптом затухания
    /// </summary>
    public float FadeAlpha { get; private set; }
    /// <summary>
    /// Направление затухания: положительное - к стандартному состоянию, отрицательное - пропадание
    /// </summary>
    public int FadeDirection { get; set; }
    
    public bool IgnoreContourRadius { get; set; }
    /// <summary>
    /// Time of the last mouse press
    /// </summary>
    public float LastMousePressTime { get; set; }
    
    public bool ReproductionMode {
        get { return AutoDraw || deriv_info.ReproductionMode; }
    }
    
    /// <summary>
    /// Is used as weight in completeness calculation
    /// </summary>
    [SerializeField] int ContourWeight;
    /// <summary>
    /// Is used to determine Completeness of drawing
    /// </summary>
    [SerializeField] int ContourCount;
    /// <summary>
    /// Sums for average color calculation
    /// </summary>
    [SerializeField] float sumRA, sumGA, sumBA, sumA;

    /// <summary>
    /// The sums hold alpha-weighted channel totals, and the getter divides each by the alpha total
    /// and clamps it to 0..255. Setting a colour stores its channels as sums with weight 1. So
    /// assigning Color.clear, as Reset does, stores zeros with weight 1, and the getter then
    /// returns opaque black.
    /// </summary>
    public Color32 AverageColor {
        get {
            if(sumA <= 0) return Color.clear;
            byte r = (byte)Mathf.Clamp(sumRA / sumA, 0f, 255);
            byte g = (byte)Mathf.Clamp(sumGA / sumA, 0f, 255);
            byte b = (byte)Mathf.Clamp(sumBA / sumA, 0f, 255);
            return new Color32(r, g, b, 255);
        }
        set {
            AssignAverageColor(value.r, value.g, value.b, 1f);
        }
    }
    /// <summary>
    /// Stores the sums as given; the worker's result passes every sum divided by 255, which leaves
    /// the ratios unchanged. Matching siblings then receive the new colour but keep their own
    /// alpha. Renderer.material gives each renderer its own material instance.
    /// </summary>
    void AssignAverageColor(float r, float g, float b, float a) {
        sumRA = r;
        sumGA = g;
        sumBA = b;
        sumA = a;
        if (!RecolorSubstituteFrames) {
            return;
        }
        
        Transform scene = transform.parent;
        if (scene == null) {
            return;
        }
        
        string prefix = name + "_";
        Color32 color = AverageColor;
        for (int i = 0; i < scene.childCount; i++) {
            Transform sub_frame = scene.GetChild(i);
            if (!sub_frame.name.StartsWith(prefix)) {
                continue;
            }
            Renderer rnd = sub_frame.GetComponent<Renderer>();
            Material mat = rnd.material;
            if (mat.HasProperty("_Color")) {
                mat.color = ((Color)color).SetA(mat.color.a);
            }
        }
    }

    /// <summary>
    /// Пользователю показан вид закраски вне процесса рисовки
    /// </summary>
    public bool LookerStateSave { get; set; }


    /// <summary>
    /// This object's mesh; it is null when the object has none, which HasMesh reports.
    /// </summary>
    Mesh DrawingZoneMesh {
        get { return ObjectUtils.GetMesh(gameObject); }
    }

    /// <summary>
    /// Without a template, the zone is the visible screen. The two screen corners are projected
    /// into world space and the spans along the world X and Y axes are converted to local lengths.
    /// The result is returned as bounds centred on the local origin. With a template, the mesh
    /// bounds are used.
    /// </summary>
    public Bounds DrawingZoneBounds {
        get {
            if (!HasTemplate) {
                // Плоскости экрана относительно координаты объекта
                Camera cam = Camera.main;
                if (cam == null) cam = Camera.current;
                Vector3 lb = cam.ScreenToWorldPoint(new Vector3(0, 0));
                Vector3 tr = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
                
                Matrix4x4 convert = transform.worldToLocalMatrix;
                
                Vector3 dir_t = transform.position;
                
                Vector3 dir_x = new Vector3(tr.x - lb.x, 0, 0);
                Vector3 dir_y = new Vector3(0, tr.y - lb.y, 0);

                dir_x = convert.MultiplyPoint3x4(dir_t + dir_x);
                dir_y = convert.MultiplyPoint3x4(dir_t + dir_y);

                return new Bounds(Vector3.zero, new Vector3(dir_x.magnitude, dir_y.magnitude));
            }

            return MeshUtils.CalculateBounds(DrawingZoneMesh);
        }
    }

    /// <summary>
    /// With a template this is the mesh's full UV rectangle, which the canvas transform and the
    /// gizmo use as the zone's local extent.
    /// </summary>
    public Rect DrawingZoneFullRect {
        get {
            if (!HasTemplate) {
                return DrawingZoneBounds.ToRect();
            }
            return MeshUtils.FullUVRect(DrawingZoneMesh);
        }
    }
    
    
    /// <summary>
    /// Drawing zone exists
    /// </summary>
    public bool IsLiving {
        get { return _DrawingZone != null; }
    }
    
    /// <summary>
    /// A template is the destination material. Baking, the masked canvas, completeness measurement
    /// and the per-source save format all depend on it.
    /// </summary>
    public bool HasTemplate {
        get { return deriv_info.DstMat != null; }
    }
    
    public bool HasMesh {
        get { return DrawingZoneMesh != null; }
    }
    
    /// <summary>
    /// True once either the pixmap or the canvas transform has been created; both are created
    /// lazily by their getters.
    /// </summary>
    public bool IsDrawingInitialized {
        get { return _PaintingPixmap != null || _canvas_coodrsys != null; }
    }
    
    /// <summary>
    /// Gets the world size of one canvas pixel. For a square pixel of side a the transformed
    /// diagonal is a times the square root of 2, so dividing by that root returns a. For example, a
    /// 10x10 zone on a 100x100 texture at unit scale gives 0.1. It returns 1 before drawing is
    /// initialized.
    /// </summary>
    public float PixelSize {
        get {
            if (!IsDrawingInitialized) return 1f;
            Rect dzone_rect = DrawingZoneFullRect;
            Vector2i texture_size = PaintingTextureSize;
            Vector2 pixel_size = dzone_rect.size().Div(texture_size);
            return transform.TransformDirection(pixel_size.To3D()).magnitude / Mathf.Sqrt(2);
        }
    }

    public float CameraSize { get; private set; }

    public Vector3 CameraDiff { get; private set; }

    public Material LoadedUserTextureMaterial { get; private set; }

    /// <summary>
    /// True only when loading was requested and a fallback or saved material is actually in place.
    /// </summary>
    public bool LoadedUserData {
        get { return LoadUserDataAtStart && LoadedUserTextureMaterial != null; }
    }

    /// <summary>
    /// With a template, this is based on the texture existing; otherwise, merely on the painter
    /// having been created, whatever its tile count.
    /// </summary>
    public bool UserPaintingExists {
        get {
            if (HasTemplate) {
                return PaintingTexture != null;
            }
            return _painter != null;
        }
    }
    

    /// <summary>
    /// Assigning a shader resets the material's render queue to the shader's default, so the queue
    /// is saved first and restored afterwards.
    /// </summary>
    void SetShaderKeepQueue(Material mat, Shader shader) {
        int renderQueue = mat.renderQueue;
        mat.shader = shader;
        mat.renderQueue = renderQueue;
    }
    

    /// <summary>
    /// Projects the rect's width and height edges, starting from the object's origin, through
    /// Camera.main, and measures their lengths on screen. Each length is divided by the resolution,
    /// rounded and kept at 1 or more. For example, an edge spanning 800 screen pixels at resolution
    /// 2 gives 400.
    /// </summary>
    void CalcRequiredTextureSize(out int w, out int h, out float scaledW, out float scaledH, float spatial_resolution = 1f) {
        Camera cam = Camera.main;
        Rect rect = DrawingZoneFullRect;
        
        Matrix4x4 convert = transform.localToWorldMatrix;
        
        Vector3 lb = transform.position;
        Vector3 sv = cam.WorldToScreenPoint(lb);
            
        Vector3 dir_x = new Vector3(rect.width, 0, 0);
        Vector3 dir_y = new Vector3(0, rect.height, 0);

        dir_x = convert.MultiplyVector(dir_x);
        dir_y = convert.MultiplyVector(dir_y);
        
        dir_x = cam.WorldToScreenPoint(lb + dir_x) - sv;
        dir_y = cam.WorldToScreenPoint(lb + dir_y) - sv;
        
        scaledW = dir_x.To2D().magnitude / spatial_resolution;
        scaledH = dir_y.To2D().magnitude / spatial_resolution;
        
        w = Mathf.Max(1, Mathf.RoundToInt(scaledW));
        h = Mathf.Max(1, Mathf.RoundToInt(scaledH));
    }    
    
    
    /// <summary>
    /// Only clears the worker's run flag; a running worker stops at its next check.
    /// </summary>
    void OnDestroy() {
        StopProcessingThread();
    }
    
    void OnApplicationQuit() {
        StopProcessingThread();
    }
    
    /// <summary>
    /// Runs on every change of DrawingEnabled. Switching off releases brush collections and, if the
    /// contour was complete, stops the automatic move to the next colour. Switching on prepares a
    /// fresh drawing session.
    /// </summary>
    void InitDrawing() {
        ContourAnalyzisSettings s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        
        if (!DrawingEnabled && s != null) {
            s.ClearBrushCollections(this);
        }
        
        if (!DrawingEnabled && IsComplete) {
            NextOnComplete = false;
        }
        
        if (!DrawingEnabled || deriv_info.UseSource) {
            return;
        }

        // Reset disposes all drawing state and clears _DrawingEnabled, so the flag is restored
        // right away; the backing field is used so that InitDrawing is not re-entered.
        if (!IsDrawingInitialized) {
            // Processing state reset
            Reset();
            _DrawingEnabled = true;
        }

        UnloadUnusedSrc();
        // Still uninitialized here, because Reset cleared the pixmap and the canvas transform.
        if (!IsDrawingInitialized) {
            // Для перехода на следующий цвет
            NextOnComplete = true;

            if (ShowHintAnimation) {
                // Show animation
                DrawableHintAnimator hint = MonoBehaviourSingleton<DrawableHintAnimator>.Instance;
                if (hint != null) {
                    hint.SetDrawable(this);
                }
            }
        }
       
        // A shown saved painting, or missing settings, turns drawing back off through the field
        // without calling InitDrawing again.
        if (LoadedUserData || s == null) {
            _DrawingEnabled = false;
            return;
        }
       
        // A contour that is already at or above the reset level keeps NextOnComplete false, so it
        // does not advance again.
        if (Completeness >= s.ResetCompletenessAt) {
            NextOnComplete = false;
        }
        
        CanvasPainter.TextureTile.filter_mode = s.PaintingFilterMode;
        if (NonemptyTiles == null) {
            NonemptyTiles = new Dictionary<Vector2i, bool>();
        }

        // Loads a saved painting before sizing, so an existing texture's size takes priority in
        // PaintingTextureSize.
        if (ScenarioPlayer.GetBoolVar("[DontDrawFromScratch]", false, false)) {
            LoadUserPainting();
        }
        // Clears the cached size so that it is recomputed from the current camera and resolution.
        RecalculatePaintingTextureSize();
        
        CompletenessIsCalculated = true;
        FadeDirection = 1;


        // Picks the starting fade with a step of 1. A normal template starts hidden and fades in
        // through Update. Reproduction starts fully shown with the marker set to the most common
        // colour. Free painting starts hidden only when tiles already exist.
        if (HasTemplate) {
            // The object shows the painting material until the drawing zone child takes over.
            if (!IsLiving) {
                var rndr = GetComponent<Renderer>();
                rndr.sharedMaterial = PaintingMaterial;
            }
            
            if (deriv_info.ReproductionMode) {
                s.MarkerColor = deriv_info.MostCommonColor;
                ApplyFadeAlpha(1, 1);
            }
            else {
                ApplyFadeAlpha(0, 1);
            }
        }
        else if (deriv_info.ReproductionMode) {
            ApplyFadeAlpha(1, 1);
        }
        else if (painter.Tiles.Count > 0) {
            ApplyFadeAlpha(0, 1);
        }
        else {
            ApplyFadeAlpha(1, 1);
        }
    }
    
    /// <summary>
    /// The collider is removed because the drawing zone creates its own BoxCollider. The sprite
    /// component is disabled, and the saved painting is loaded when requested or when no settings
    /// exist.
    /// </summary>
    void Start() {
        UnloadUnusedSrc();

        Collider to_dispose = GetComponent<Collider>();
        ObjectUtils.TryDestroy(to_dispose);

        var uni2D = GetComponent<Uni2DSprite>();
        if (uni2D != null) {
            uni2D.enabled = false;
        }
        
        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        if (LoadUserDataAtStart || settings == null) {
            ForceLoadUserPainting();
        }
        
        // Unity calls OnEnable before Start; this flag makes OnEnable skip that first call and
        // reload only on later re-enables.
        started = true;
    }
    bool started;
    
    void OnEnable() {
        if (!started) {
            return;
        }

        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        if (LoadUserDataAtStart || settings == null) {
            ForceLoadUserPainting();
        }
    }

    /// <summary>
    /// Shows the saved painting in place of a live drawing. It loads into a texture that is not
    /// readable by the CPU. It does nothing in reproduction mode, for source-based contours, or
    /// when a loaded material already exists.
    /// </summary>
    public void ForceLoadUserPainting() {
        if (deriv_info.ReproductionMode) {
            return;
        }

        if (!deriv_info.UseSource && LoadedUserTextureMaterial == null) {
            LoadUserPainting(makeNoLongerReadable: true);
            // This applies only while no drawing zone exists. The component is then disabled, so
            // Update stops touching the object.
            if (HasTemplate && !IsLiving) {
                if (UserPaintingExists) {
                    var shaderTrans = Shader.Find("Unlit/Transparent");
                    var matTrans = new Material(shaderTrans).MarkGC();
                    matTrans.mainTexture = PaintingTexture;
                    LoadedUserTextureMaterial = matTrans;
                    GetComponent<Renderer>().sharedMaterial = matTrans;
                    // Marking the data as loaded makes LoadedUserData true, so a later InitDrawing
                    // turns drawing back off.
                    LoadUserDataAtStart = true;
                }
                else {
                    var shader = Shader.Find("Custom/UserTexturesNotFound");
            
                    // Shader.Find returns null when the shader is not available, and in that case
                    // the renderer is left unchanged.
                    if (shader != null) {
                        Material mat = GetComponent<Renderer>().sharedMaterial.CopyMaterial().MarkGC();
                        SetShaderKeepQueue(mat, shader);
                        mat.EnableKeyword("VECTOR_AA");
                        mat.DisableKeyword("VECTOR_ON");
                        UpdateAA(mat);
            
                        LoadedUserTextureMaterial = mat;
                        GetComponent<Renderer>().sharedMaterial = mat;
            
                        // The updater keeps the antialiasing width current, since it depends on
                        // the zone's screen size.
                        if (UpdateAntialiasing) {
                            var upd = this.EnsureComponent<AntialiasUpdater>();
                            upd.drawable = this;
                        }
                    }
                }
                
                enabled = false;
            }
        }
    }
    
    /// <summary>
    /// The antialiasing width is the distance-field size per screen pixel, scaled to a byte step,
    /// with the vector length doubled. It is computed at resolution 1, so it tracks screen pixels
    /// rather than canvas pixels.
    /// </summary>
    internal void UpdateAA(Material mat) {
        if (mat.HasProperty("_AA_Size")) {
            int w, h;
            float sw, sh;
            CalcRequiredTextureSize(out w, out h, out sw, out sh);
            Vector2 texture_size = new Vector2(w, h);
            float aa_size = (deriv_info.MaskDFSize.Div(texture_size) / 255f).magnitude * 2;
            mat.SetFloat("_AA_Size", aa_size);
        }
    }
    
    
    public bool UpdateAntialiasing;
    
    /// <summary>
    /// Pushes the CPU pixmap to the GPU texture. In reproduction mode it first blits every tile
    /// into the pixmap. The texture is created on first use and bound to the painting material.
    /// </summary>
    void UpdatePaintingTexture() {
        if (UpdatePaintingTexture_RecursionLock) {
            return;
        }
        UpdatePaintingTexture_RecursionLock = true;

        var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        {
            FilterMode filter_mode = FilterMode.Bilinear;
            if (s != null) {
                filter_mode = s.PaintingFilterMode;
            }
            
            // Update
            if (deriv_info.ReproductionMode && _painter != null) {
                foreach (var kv in painter.Tiles) {
                    CanvasPainter.TextureTile tile = kv.Value;
                    // Tiles share a one-pixel border, so their stride is size minus 1. For
                    // example, with size 65 and an offset of 1, tile column 2 lands at x = 128 - 1
                    // = 127.
                    var tx = tile.tx * (tile.size - 1) - (int) canvas_offset.x;
                    var ty = tile.ty * (tile.size - 1) - (int) canvas_offset.y;
                    PaintingPixmap.Blit(tile.pixmap, tx, ty);
                }
            }
            
            if (PaintingTexture != null) {
                PaintingPixmap.ToTexture(PaintingTexture);
            }
            else {
                PaintingTexture = PaintingPixmap.ToTexture().MarkGC();
                PaintingTexture.filterMode = filter_mode;
                if (deriv_info.ReproductionMode) {
                    PaintingMaterial.mainTexture = PaintingTexture;
                }
                else if (s != null && LoadedUserTextureMaterial == null) {
                    PaintingMaterial.SetTexture("_PaintingTex", PaintingTexture);
                }
            }
        }
        
        UpdatePaintingTexture_RecursionLock = false;
    }
    
    /// <summary>
    /// Applies one fade step. For a normal template it swaps between the filling shader (fully
    /// opaque) and the painting shader and sets both alphas. It then sets every tile's colour alpha
    /// and stores the new FadeAlpha.
    /// </summary>
    void ApplyFadeAlpha(float new_alpha, float alpha_step) {
        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

        float isOpaque = new_alpha == 1f ? 1 : 0;
        
        if (HasTemplate) {
            // Приток уже закрашенного в текстуру
            if (!DrawingEnabled && FadeAlpha == 1f) {
                UpdatePaintingTexture();
            }
            
            if (!deriv_info.ReproductionMode) {
                var mat = PaintingMaterial;
            
                // Применение изменений к контуру
                if (isOpaque == 1) {
                    SetShaderKeepQueue(mat, FillingShader);
                }
                else {
                    SetShaderKeepQueue(mat, PaintingShader);
                }
    
                // Fading in: the object's own renderer is hidden once alpha reaches 1, because the
                // drawing zone and the tiles then show the painting. A positive step keeps the
                // filling alpha at zero.
                if (FadeDirection >= 0) {
                    if (alpha_step > 0) {
                        mat.SetFloat("_FillingAlpha", 0);
                    }
                    else {
                        mat.SetFloat("_FillingAlpha", (1 - new_alpha) * FillingAlphaMax);
                    }
                    mat.SetFloat("_PaintingAlpha", 1 - isOpaque);
                    EnableRendererOnAlpha(GetComponent<Renderer>(), 1-new_alpha, apply_alpha: true);
                }
                else {
                    // Fading out: the object's renderer and the painting alphas follow the new
                    // alpha directly.
                    EnableRendererOnAlpha(GetComponent<Renderer>(), new_alpha, apply_alpha: true);
                    mat.SetFloat("_FillingAlpha", new_alpha * FillingAlphaMax);
                    mat.SetFloat("_PaintingAlpha", new_alpha);
                }
                
                mat = DrawingZoneMaterial;
                mat.SetColor("_Color", Color.white.SetA(new_alpha));
            }
        }
        
        // A zone without a mesh never lowers its alpha while fading in.
        if (!HasMesh && FadeDirection >= 0) {
            new_alpha = Mathf.Max(new_alpha, FadeAlpha);
        }
        
        foreach(var kv in painter.Tiles) {
            CanvasPainter.TextureTile tile = kv.Value;
            tile.material.SetColor("_Color", Color.white.SetA(new_alpha));
            EnableRendererOnAlpha(tile.tfm.GetComponent<Renderer>(), new_alpha);
        }

        FadeAlpha = new_alpha;
    }

    float alpha_before_hide = 1f;

    /// <summary>
    /// Shows or hides the renderer by whether alpha is zero. With apply_alpha, PaintingMaterial's
    /// colour alpha is saved before it is zeroed and restored when the renderer is shown again,
    /// whatever material the renderer itself uses.
    /// </summary>
    void EnableRendererOnAlpha(Renderer rndr, float new_alpha, bool apply_alpha = false) {
        var mat = PaintingMaterial;
        if (new_alpha == 0) {
            if (rndr.enabled) {
                rndr.enabled = false;
            }

            if (apply_alpha && mat.HasProperty("_Color")) {
                alpha_before_hide = mat.color.a;
                mat.color = mat.color.SetA(0);
            }
        }
        else {
            if (!rndr.enabled) { 
                rndr.enabled = true;
            }

            if (apply_alpha && mat.HasProperty("_Color")) {
                mat.color = mat.color.SetA(alpha_before_hide);
            }
        }
    }

    /// <summary>
    /// Outlines each tile with a LineRenderer built once from the tile mesh's vertices. On later
    /// calls only the line's enabled state is synced to the tile renderer.
    /// </summary>
    void DisplayDebugTiles() {
        var painter = _painter;
        if (painter == null) {
            return;
        }
        foreach (var kv in painter.Tiles) {
            CanvasPainter.TextureTile tile = kv.Value;
            var lr = tile.tfm.GetComponent<LineRenderer>();
            if (lr != null) {
                lr.enabled = tile.tfm.GetComponent<Renderer>().enabled;
            }
            else {
                lr = tile.tfm.gameObject.AddComponent<LineRenderer>();
                if (DebugTilesMaterial == null) {
                    DebugTilesMaterial = new Material(Shader.Find("Unlit/TintedTextureShader")).MarkGC();
                    DebugTilesMaterial.color = Color.black;
                }

                lr.sharedMaterial = DebugTilesMaterial;
                lr.useWorldSpace = false;
                lr.SetWidth(2f, 2f);
                lr.SetColors(Color.black, Color.black);

                var src = tile.mesh.vertices;
                var bounds = tile.mesh.bounds;
                var center = bounds.center;

                var src_count = src.Length;
                lr.SetVertexCount(src_count + 1);
                // One extra point wraps back to the first vertex through the modulo, which closes
                // the outline.
                for (int i = 0; i < src_count+1; i++) {
                    lr.SetPosition(i, center + (src[i % src_count] - center) * 1f);
                }
            }
        }
    }
    
    /// <summary>
    /// Drives fading, painting, completeness and teardown. It stops early while no settings exist,
    /// while a saved painting is shown, for source contours, and when drawing is off and the zone
    /// is already fully faded.
    /// </summary>
    void Update() {
        ContourAnalyzisSettings s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        if (s == null) {
            return;
        }
        
        if (s.DebugTiles) {
            DisplayDebugTiles();
        }

        if (LoadedUserTextureMaterial != null) {
            return;
        }
        if (deriv_info.UseSource) {
            return;
        }
        
        // Затухание
        if (!DrawingEnabled && FadeAlpha == 0) {
            return;
        }

        // Затухание
        float alpha_step = Time.deltaTime / s.ZoneFadeDuration;
        if (deriv_info.ReproductionMode) {
            alpha_step = 1;
        }
        if (!DrawingEnabled) {
            alpha_step = -alpha_step;
        }

        float new_alpha = Mathf.Clamp01(FadeAlpha + alpha_step);
        if (new_alpha != FadeAlpha) {
            ApplyFadeAlpha(new_alpha, alpha_step);
        }

        // Исправление перспективной проекции - действие разового затухания
        if (!CameraSizeInitialized && IsDrawingInitialized) {
            Camera mainCam = Camera.main;
            CameraSize = mainCam.orthographicSize / PixelSize;
            
            CameraDiff = mainCam.transform.position - transform.position;
            CameraSizeInitialized = true;
        }

        // Если текущий контур выбран
        if (DrawingEnabled) {
            PaintNow();
            if (WasLoadedFromSave) {
                WasLoadedFromSave = false;
                ContourCount = 0;
                ContourWeight = 0;
            }

            if (HasTemplate && !ReproductionMode && !WasLoadedFromSave)
            {
                
                // In nonstop mode a new measurement starts whenever the last result has been
                // consumed or none is running, so the worker is restarted every time it finishes.
                if (s.NonstopCompletenessCalculations) {
                    if (CompletenessIsCalculated || processingState == null) {
                        StopProcessingThread();
                        CompletenessIsCalculated = false;
                        StartProcessingThread();
                    }
                }

                bool processing_state_done = processingState != null && processingState.done;
                // Reads the worker's result back exactly once per run: the average colour, the
                // contour count as both count and weight, and, outside nonstop mode, the nonempty
                // tile set, which also trims the painter's tiles.
                if (processing_state_done && !CompletenessIsCalculated) {

                    // Apply data back
                    
                    AssignAverageColor(
                        processingState.sumRA / 255f,
                        processingState.sumGA / 255f,
                        processingState.sumBA / 255f,
                        processingState.sumA / 255f
                    );

                    ContourCount = processingState.ref_count;
                    ContourWeight = ContourCount;

                    if (!s.NonstopCompletenessCalculations) {
                        NonemptyTiles = processingState.NonemptyTiles;
                        painter.IntersectTileSet(NonemptyTiles);
                    }

                    CompletenessIsCalculated = true;
                }
                
                // Because the weight equals the count here, both ratios use the same count. For
                // example, 450 over a total count of 500 gives 0.9, and 450 over a total weight of
                // 600 gives 0.75, so completeness is 0.9.
                float completeness1 = (float) ContourCount / deriv_info.Metadata.TotalCount;
                float completeness2 = (float) ContourWeight / deriv_info.Metadata.TotalWeight;

                Completeness = Mathf.Max(completeness1, completeness2);
                
                // This acts as a hysteresis. Above the sufficient level the contour completes only
                // after DelayBeforeAccept seconds without a press; below the reset level it
                // becomes incomplete again; between the two levels the state is kept.
                if (Completeness > s.SufficientCompleteness) {
                    if (Time.time > LastMousePressTime + s.DelayBeforeAccept) {
                        IsComplete = true;
                    }
                }
                else if (Completeness < s.ResetCompletenessAt) {
                    IsComplete = false;
                    NextOnComplete = true;
                }
            }
        }
        // Если закраска уже затухла
        else if (IsLiving && FadeAlpha == 0) {
            painter = null;
            canvas_coodrsys = null;
            DrawingZone = null;
            DrawingZoneMaterial = null;
            StopProcessingThread();
            if (HasTemplate) {
                SaveUserPainting();
            }
            if (FadeDirection > 0) {
                WasLoadedFromSave = false;
            }
        }
    }

    /// <summary>
    /// In reproduction mode painting also runs at the fixed timestep, in addition to Update.
    /// </summary>
    void FixedUpdate() {
        if (!ReproductionMode) {
            return;
        }
        if (DrawingEnabled) {
            PaintNow();
        }
    }

    /// <summary>
    /// Casts a ray from the emulated pointer along +Z onto the canvas plane and converts the hit
    /// point to canvas-local coordinates, where one unit is one canvas pixel. Left adds 1 and right
    /// subtracts 1, so pressing both gives 0. A miss leaves the position at zero and the mode at
    /// zero.
    /// </summary>
    void CalculateMouse(out Vector3 mpos, out int paint_mode) {
        var mouse = MonoBehaviourSingleton<MouseEmulator>.Instance;
        paint_mode = 0;
        mpos = Vector3.zero;
        
        // local coordinate of world mouse position
        Transform transform = canvas_coodrsys.transform;
        var ray = new Ray(mouse.GetPos(), Vector3.forward);
        var plane = new Plane(transform.forward, transform.position);
        float distance;
        if (!plane.Raycast(ray, out distance)) {
            return;
        }
        Vector3 hit = ray.GetPoint(distance);
        mpos = transform.worldToLocalMatrix.MultiplyPoint3x4(hit);
        mpos.z = 0;
        
        if (mouse.GetButton(1)) {
            paint_mode -= 1;
        }
        if (mouse.GetButton(0)) {
            paint_mode += 1;
        }
    }

    
    public bool ShowHintAnimation = true;
    
    /// <summary>
    /// Runs once per frame while drawing. It reads the pointer, cancels strokes that began on a
    /// widget and refreshes the brush. It then either paints a smoothed segment or, once the press
    /// ends, closes the stroke and starts the completeness worker.
    /// </summary>
    public void PaintNow() {
        
        var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

        Vector3 mpos;
        int paint_mode;
        CalculateMouse(out mpos, out paint_mode);
        
        // Eraser mode inverts the sign, so the left button erases and the right button paints.
        if (s.MarkerIsEraser) {
            paint_mode *= -1;
        }
        
        if (paint_mode != 0) {
            LastMousePressTime = Time.time;
        }

        if (!deriv_info.ReproductionMode) {
            if (InputMT.GetMouseButtonDown(0) || InputMT.GetMouseButtonDown(1)) {
                var gui = MonoBehaviourSingleton<SpriteGUIController>.Instance;
                if (gui != null) {
                    var widget = gui.WidgetUnderMouse;
                    startedOnWidget = widget != null;
                }
            }
            if (startedOnWidget) {
                paint_mode = 0;
            }
        }
        
        painter.EraserMode = s.MarkerIsEraser;
        UpdateBrush();

        // Reset each frame so that Paint accumulates only this frame's distance for the sound.
        stroke_length = 0;

        if (paint_mode != 0) {
            // Outside nonstop mode, any painting cancels the running measurement and marks the
            // result as stale.
            if (!s.NonstopCompletenessCalculations) {
                StopProcessingThread();
                CompletenessIsCalculated = false;
            }
            painter.EraserMode = paint_mode < 0;
            UpdateBrush();

            // Painting waits until the fade-in has finished; Begin and End bracket every stamp of
            // this frame.
            if (FadeAlpha == 1f) {
                painter.Begin();

                // Запись кадра в очередь позиций
                float accuracy = 1f / FinalSpatialResolution;
                bool ignore_tau = deriv_info.ReproductionMode;
                trajectory_smoother.NewPoint(mpos, accuracy, Paint, ignore_tau);
                
                painter.End();
            }
        }
        else {
            // At the end of a stroke a free painting is saved right away. The smoother is cleared
            // so the next press starts a new stroke instead of joining the old one.
            if(trajectory_smoother.previous_data) {
                if (!HasTemplate) {
                    SaveUserPainting();
                }
                trajectory_smoother.previous_data = false;
            }
            // Returns without effect if a worker is already running or the preconditions fail.
            StartProcessingThread();
        }

        UpdatePaintSound();
    }
    
    /// <summary>
    /// Keeps an exponential moving average of the per-frame stroke length. For example, with tau 3
    /// and a previous average of 0, a length of 8 gives 2; a second frame of 8 gives (8 + 6) / 4 =
    /// 3.5.
    /// </summary>
    void UpdatePaintSound() {
        var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

        avg_paint_speed = (stroke_length + avg_paint_speed * s.PaintSoundTau) / (1 + s.PaintSoundTau);
        
        CanvasBrushPreset bp = s.ActiveBrushPreset(painter.EraserMode);

        bp.UpdateSound(painter.EraserMode, avg_paint_speed*s.PaintSoundScale);
    }
    
    float stroke_length = 0;
    float avg_paint_speed = 0;

    bool _DrawingEnabled;

    /// <summary>
    /// Пользователь находится в активном состоянии рисования - можно закрашивать
    /// </summary>
    public bool DrawingEnabled {
        get { return _DrawingEnabled; }
        // InitDrawing runs only when the value actually changes.
        set {
            if(_DrawingEnabled == value) return;
            _DrawingEnabled = value;
            InitDrawing();
        }
    }
    
    /// <summary>
    /// Sets the brush diameter in canvas pixels. For free painting, or when contour radius is
    /// ignored, the marker scale is divided by the resolution. For a template it is multiplied by
    /// the contour's average radius and the shorter pixmap side; for example, 0.5 x 0.02 x 300
    /// gives a radius of 3 and a diameter of 6.
    /// </summary>
    void UpdateBrush() {
        var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

        float resolution = FinalSpatialResolution;
        
        float scale;
        if (painter.EraserMode) {
            scale = s.EraserScale;
        }
        else {
            scale = s.MarkerScale;
        }

        if (IgnoreContourRadius || !HasTemplate) {
            scale = scale / resolution;
        }
        else if (HasTemplate) {
            scale *= deriv_info.Metadata.AverageRadius;
            scale *= PaintingPixmap.size.min;
        }

        float diameter = scale * 2;

        // The eraser paints with white.
        Color32 color = painter.EraserMode ? (Color32) Color.white : s.MarkerColor;
        
        CanvasBrushPreset bp = s.ActiveBrushPreset(painter.EraserMode);
        CanvasBrushPreset.DrawableBrushCollection collection = bp.GetBrushCollection(this);
        collection.Update(diameter * bp.scale, color);
    }

    /// <summary>
    /// Stamps one point of a stroke. The first point resets the spacing and sets the current brush.
    /// Later points count distance, and when the preset interval is reached they switch to the next
    /// brush; otherwise the brush is set to null for that point.
    /// </summary>
    void Paint(Vector2i p, bool first_point) {
        int x = p.x;
        int y = p.y;

        var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        CanvasBrushPreset bp = s.ActiveBrushPreset(painter.EraserMode);
        CanvasBrushPreset.DrawableBrushCollection collection = bp.GetBrushCollection(this);
        CanvasPainterBrush brush = collection.current_brush;

        if (first_point) {
            paint_length = 0;
            painter.Brush = brush;
        }
        else {
            Vector2 delta = (Vector2) p - last_paint_pos;
            // With a baked mask, only movement over pixels whose green channel is non-zero counts
            // toward the sound's stroke length.
            if (BakedMaskPixmap != null) {
                // count only the strokes inside the zone
                Color32 mask = BakedMaskPixmap.Get(x, y, (Color32) Color.clear);
                if (mask.g != 0) {
                    stroke_length += delta.magnitude;
                }
            }
            else {
                stroke_length += delta.magnitude;
            }

            paint_length += delta.magnitude;
            // The interval scales with brush size, so larger brushes are spaced proportionally
            // farther apart.
            float interval = bp.interval * brush.BrushSize;
            if (paint_length >= interval) {
                paint_length = 0;
                int brush_step = 1;
                int brush_count = collection.brushes.Length;
                if (bp.random) {
                    // The integer Random.Range excludes its upper bound. For example, with 5
                    // brushes the step is 1 to 3, so a random switch never lands back on the same
                    // brush.
                    brush_step = UnityEngine.Random.Range(1, brush_count - 1);
                }
                collection.current_id = (collection.current_id + brush_step) % brush_count;
                painter.Brush = collection.current_brush;
            }
            else {
                painter.Brush = null;
            }
        }

        last_paint_pos = (Vector2) p;
        painter.Paint(x, y);
    }

    /// <summary>
    /// Paints every reference contour point, scaled from the reference map to the pixmap and
    /// shifted by the canvas offset, as one stroke. It then restarts the completeness measurement.
    /// </summary>
    public void AutoWin() {
        if (!HasTemplate) {
            return;
        }

        ContourRefMap refmap = deriv_info.Metadata.RefMap;
        float scale_x = (float) PaintingPixmap.w / refmap.w;
        float scale_y = (float) PaintingPixmap.h / refmap.h;

        painter.EraserMode = false;
        UpdateBrush();

        bool first_point = true;
        painter.Begin();
        foreach (ContourPoint point in deriv_info.Metadata.Points) {
            float px = point.x * scale_x + canvas_offset.x;
            float py = point.y * scale_y + canvas_offset.y;
            Paint((Vector2i) new Vector2(px, py), first_point);
            first_point = false;
        }
        painter.End();

        StopProcessingThread();
        CompletenessIsCalculated = false;
        StartProcessingThread();
    }


    TrajectorySmoother _trajectory_smoother;
    
    /// <summary>
    /// Created on first use; NewPoint rereads tau from the settings on every call anyway.
    /// </summary>
    TrajectorySmoother trajectory_smoother {
        get {
            if(_trajectory_smoother == null) {
                var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;                
                _trajectory_smoother = new TrajectorySmoother(s.MarkerTau);
            }
            return _trajectory_smoother;
        }
    }

    public Texture2D PaintingTexture { get; set; }

    /// <summary>
    /// An existing texture's size always wins. Otherwise the size is computed once at the final
    /// resolution and cached until RecalculatePaintingTextureSize clears it.
    /// </summary>
    Vector2i PaintingTextureSize {
        get {
            if (PaintingTexture != null) {
                return new Vector2i(PaintingTexture.width, PaintingTexture.height);
            }
            if (_PaintingTextureSize.max <= 0) {

                int w, h;
                float szf_w, szf_h;
                CalcRequiredTextureSize(out w, out h, out szf_w, out szf_h, FinalSpatialResolution);
                
                var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
                // The override sets the longer side and keeps the aspect ratio. For example, 512
                // with a scaled size of 800x400 (ratio 2) gives 512x256.
                if (s.DrawableResolutionOverride > 0) {
                    float ratio = (szf_w / szf_h);
                    w = (int) (s.DrawableResolutionOverride * Mathf.Min(1, ratio));
                    h = (int) (s.DrawableResolutionOverride * Mathf.Min(1, 1 / ratio));
                }
                
                _PaintingTextureSize = new Vector2i(w, h);
            }

            return _PaintingTextureSize;
        }
    }
    Vector2i _PaintingTextureSize;

    void RecalculatePaintingTextureSize() {
        _PaintingTextureSize = new Vector2i(0,0);
        _PaintingTextureSize = PaintingTextureSize;
    }

    
    #region Lazy properties
    Shader FillingShader;
    Shader PaintingShader;

    Material _PaintingMaterial;
    /// <summary>
    /// Reproduction copies the template material and uploads the texture right away. Otherwise the
    /// settings' combined material gets the template texture, the painting texture and zero alphas.
    /// The baked mask, when available, replaces the main texture and turns the vector keyword off.
    /// The original shader and the filling shader are kept for ApplyFadeAlpha.
    /// </summary>
    Material PaintingMaterial {
        get {
            if (_PaintingMaterial == null) {
                if (deriv_info.ReproductionMode) {
                    _PaintingMaterial = new Material(deriv_info.DstMat).MarkGC();
                    UpdatePaintingTexture();
                }
                else {
                    var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
                    
                    _PaintingMaterial = new Material(s.FillingAndDrawingMaterial).MarkGC();
                    _PaintingMaterial.mainTexture = deriv_info.DstMat.mainTexture;
                    _PaintingMaterial.SetTexture("_PaintingTex", PaintingTexture);
                    _PaintingMaterial.SetFloat("_FillingAlpha", 0);
                    _PaintingMaterial.SetFloat("_PaintingAlpha", 0);

                    deriv_info.SetVectorKeyword(_PaintingMaterial);

                    if (BakeIsPossible) {
                        _PaintingMaterial.mainTexture = BakedMaskTexture;
                        ContourDerivativeInfo.SetVectorKeyword(_PaintingMaterial, false);
                    }
                    
                    PaintingShader = _PaintingMaterial.shader;
                    FillingShader = Shader.Find("Custom/FillingShader");
                }
            }
            return _PaintingMaterial;
        }
    }
    Pixmap<Color32> _PaintingPixmap;

    /// <summary>
    /// Built from the existing texture or as a transparent white image of the computed size. The
    /// field is assigned before UpdatePaintingTexture, which reads it back.
    /// </summary>
    Pixmap<Color32> PaintingPixmap {
        get {
            if (_PaintingPixmap == null) {
                if (PaintingTexture != null) {
                    _PaintingPixmap = (Pixmap<Color32>) (Texture) PaintingTexture;
                }
                else {
                    Vector2i tex_size = PaintingTextureSize;
                    _PaintingPixmap = new Pixmap<Color32>(tex_size.x, tex_size.y, Color.white.SetA(0f));
                }

                UpdatePaintingTexture();
            }

            return _PaintingPixmap;
        }
    }

    GameObject _canvas_coodrsys;

    /// <summary>
    /// The child's local scale is one canvas pixel in zone units, so the painter works in pixel
    /// coordinates. Its origin is the rect minimum moved by (0.5 - offset) pixels; an offset of 1
    /// moves it half a pixel toward negative X and Y.
    /// </summary>
    GameObject canvas_coodrsys {
        get {
            if (_canvas_coodrsys == null) {
                Rect dzone_rect = DrawingZoneFullRect;
                Vector2 dzone_size = dzone_rect.size().Div(PaintingTextureSize); 
                var corner_adjust = dzone_size.Mul(Vector2.one*0.5f - canvas_offset);
                
                _canvas_coodrsys = new GameObject("CanvasCoordSystem");
                Transform tfm = _canvas_coodrsys.transform;
                tfm.parent = transform;
                tfm.localRotation = Quaternion.identity;
                tfm.localPosition = (dzone_rect.min()+corner_adjust).To3D();
                tfm.localScale = dzone_size.To3D(1);
            }

            return _canvas_coodrsys;
        }
        // Only null is accepted, and it destroys the object; any other value is ignored. The other
        // lazy properties' setters follow the same rule.
        set {
            if (value == _canvas_coodrsys) return;
            if (value != null) return;
            Destroy(_canvas_coodrsys);
            _canvas_coodrsys = null;
        }
    }

    int _TileSize;
    
    /// <summary>
    /// Read from the settings once; it stays 0 without settings, and LoadUserPainting overwrites it
    /// from the file.
    /// </summary>
    int TileSize {
        get {
            if(_TileSize <= 0) {
                var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
                if (s != null) {
                    _TileSize = s.TileSize;
                }
            }
            return _TileSize;
        }
    }

    CanvasPainter_CPU _painter;

    /// <summary>
    /// Creates the CPU tile painter under the canvas transform. A normal template uses a masked
    /// shader, so paint outside the zone is hidden. A pixmap that already exists is copied into the
    /// tiles, limited to the nonempty set.
    /// </summary>
    CanvasPainter_CPU painter {
        get {
            if (_painter == null) {
                _painter = new CanvasPainter_CPU();
                _painter.AllowedTiles = AllowedTiles;
                _painter.BackgroundColor = Color.white;
                _painter.TileSize = TileSize;
                _painter.Parent = canvas_coodrsys.transform;

                if (!HasTemplate || deriv_info.ReproductionMode) {
                    _painter.CanvasMaterial = CanvasPainter.DefaultCanvasMaterial().MarkGC();
                    _painter.CanvasMaterial.renderQueue = RenderQueue_Painter;
                }
                else {
                    _painter.CanvasMaterial = new Material(Shader.Find("Painter/CanvasMaskedShader")).MarkGC();
                    _painter.CanvasMaterial.renderQueue = RenderQueue_Painter;
                    Transform tfm = canvas_coodrsys.transform;

                    Rect rect = DrawingZoneFullRect;

                    // Maps the zone rect into canvas coordinates, so the shader can turn a tile
                    // position into a mask UV through _OffsetSize. Reading DrawingZone here
                    // creates the zone.
                    Vector3 min_t = tfm.InverseTransformPoint(rect.min().To3D(), DrawingZone.transform);
                    Vector3 max_t = tfm.InverseTransformPoint(rect.max().To3D(), DrawingZone.transform);

                    Vector3 innerOffset = min_t;
                    Vector3 innerSize = max_t - min_t;
                    
                    _painter.CanvasMaterial.SetVector("_OffsetSize", new Vector4(innerOffset.x, innerOffset.y, innerSize.x, innerSize.y));
                    _painter.CanvasMaterial.SetTexture("_MaskTex", DrawingZoneMaterial.mainTexture);
                    deriv_info.SetVectorKeyword(_painter.CanvasMaterial);

                    if (BakeIsPossible) {
                        _painter.CanvasMaterial.SetTexture("_MaskTex", BakedMaskTexture);
                        ContourDerivativeInfo.SetVectorKeyword(_painter.CanvasMaterial, false);
                    }
                }

                if (HasTemplate && _PaintingPixmap != null) {
                    _painter.Begin();
                    _painter.InitFromPixmap(_PaintingPixmap, (int) canvas_offset.x, (int) canvas_offset.y, NonemptyTiles);
                    _painter.End();
                }
            }

            return _painter;
        }
        set {
            if (value == _painter) return;
            if (value != null) return;
            _painter.Dispose();
            _painter = null;
        }
    }

    Material _DrawingZoneMaterial;

    /// <summary>
    /// Uses the template texture with the settings' zone material at the zone queue. With baking,
    /// it switches to a tinted texture shader showing the baked zone image.
    /// </summary>
    Material DrawingZoneMaterial {
        get {
            if (_DrawingZoneMaterial == null) {
                var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
                _DrawingZoneMaterial = new Material(settings.DrawingZoneMaterial).MarkGC();
                _DrawingZoneMaterial.mainTexture = deriv_info.DstMat.mainTexture;
                _DrawingZoneMaterial.renderQueue = RenderQueue_DrawingZone;
                deriv_info.SetVectorKeyword(_DrawingZoneMaterial);

                if (BakeIsPossible) {
                    SetShaderKeepQueue(_DrawingZoneMaterial, Shader.Find("Unlit/TintedTextureShader"));
                    _DrawingZoneMaterial.mainTexture = BakedZoneTexture;
                }
            }

            return _DrawingZoneMaterial;
        }
        set {
            if (value == _DrawingZoneMaterial) return;
            if (value != null) return;
            Destroy(_DrawingZoneMaterial);
            _DrawingZoneMaterial = null;
        }
    }

    GameObject _DrawingZone;

    /// <summary>
    /// A child copy of this object's mesh and renderer that shows the zone material, with a
    /// BoxCollider sized to the mesh bounds. In reproduction mode it stays hidden.
    /// </summary>
    GameObject DrawingZone {
        get {
            if (_DrawingZone == null) {
                _DrawingZone = new GameObject("<DrawingZone>");
                _DrawingZone.transform.ResetToParent(transform);

                gameObject.CloneMeshAndRenderer(_DrawingZone);

                Bounds bounds = _DrawingZone.GetMesh().CalculateBounds();
                BoxCollider col = _DrawingZone.AddComponent<BoxCollider>();
                col.center = bounds.center;
                col.extents = bounds.extents;

                _DrawingZone.GetComponent<Renderer>().sharedMaterial = DrawingZoneMaterial;
                if (deriv_info.ReproductionMode) {
                    _DrawingZone.GetComponent<Renderer>().enabled = false;
                }
            }

            return _DrawingZone;
        }
        set {
            if (value == _DrawingZone) return;
            if (value != null) return;
            Destroy(_DrawingZone);
            _DrawingZone = null;
        }
    }

    bool BakeIsPossible {
        get {
            var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
            if (settings == null) {
                return false;
            }
            if (deriv_info.UseSource) {
                return false;
            }
            // Baking also needs settings and a template that does not use the source.
            return deriv_info.GenerateDistanceFields && settings.BakeDistanceFields;
        }
    }

    /// <summary>
    /// Both baked textures come from a single bake, so reading either one creates both.
    /// </summary>
    Texture2D BakedMaskTexture {
        get {
            if (_BakedMaskTexture == null) {
                BakeTextures();
            }
            return _BakedMaskTexture;
        }
    }
    Texture2D BakedZoneTexture {
        get {
            if (_BakedZoneTexture == null) {
                BakeTextures();
            }
            return _BakedZoneTexture;
        }
    }
    #endregion
    /// <summary>
    /// Bakes once and returns the number of baked pixels. Reset then disposes everything the bake
    /// created.
    /// </summary>
    public int BakingPerformanceTest() {
        this.BakeTextures();
        int worked = BakedMaskPixmap.count;
        Reset();
        return worked;
    }
    
    Texture2D _BakedMaskTexture;
    Texture2D _BakedZoneTexture;
    /// <summary>
    /// Skips the work when both textures exist. The results are written back through ref into the
    /// mask pixmap, the allowed tiles and the two textures.
    /// </summary>
    void BakeTextures() {
        if (_BakedMaskTexture != null && _BakedZoneTexture != null) {
            return;
        }
        
        BakeTextures(
            this.name,
            PaintingTextureSize,
            deriv_info.DstMat.mainTexture,
            deriv_info.MaskDFSize,

            ref this.BakedMaskPixmap,
            ref AllowedTiles,
            ref _BakedMaskTexture,
            ref _BakedZoneTexture
        );
    }

    Pixmap<Color32> BakedMaskPixmap;
    
    /// <summary>
    /// Bakes the distance-field mask into two images at canvas size. The mask image holds each
    /// channel remapped to a hard ramp; the zone image holds a colour mixed from the four colours
    /// on the settings' zone material. It also fills the allowed tile set for the canvas grid.
    /// </summary>
    public static void BakeTextures(
        string name,
        Vector2i tex_size,
        Texture deriv_tex,
        Vector2 MaskDFSize,

        ref Pixmap<Color32> BakedMaskPixmap,
        ref Dictionary<Vector2i, bool> AllowedTiles,
        ref Texture2D _BakedMaskTexture,
        ref Texture2D _BakedZoneTexture
        ) {
        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        if (settings == null) {
            return;
        }
        
        float timer;
        string measure_info = "BAKE " + name + ": ";
        string p_scale = "32";

        var rgba_R = (Color32) settings.DrawingZoneMaterial.GetColor("_ColorR");
        var rgba_G = (Color32) settings.DrawingZoneMaterial.GetColor("_ColorG");
        var rgba_B = (Color32) settings.DrawingZoneMaterial.GetColor("_ColorB");
        var rgba_A = (Color32) settings.DrawingZoneMaterial.GetColor("_ColorA");

        int rgba_Rr = rgba_R.r;
        int rgba_Rg = rgba_R.g;
        int rgba_Rb = rgba_R.b;
        int rgba_Ra = rgba_R.a;

        int rgba_Gr = rgba_G.r;
        int rgba_Gg = rgba_G.g;
        int rgba_Gb = rgba_G.b;
        int rgba_Ga = rgba_G.a;

        int rgba_Br = rgba_B.r;
        int rgba_Bg = rgba_B.g;
        int rgba_Bb = rgba_B.b;
        int rgba_Ba = rgba_B.a;

        int rgba_Ar = rgba_A.r;
        int rgba_Ag = rgba_A.g;
        int rgba_Ab = rgba_A.b;
        int rgba_Aa = rgba_A.a;

        // All bits are set when that colour is visible and none when its alpha is zero; ANDing a
        // channel with this removes invisible colours from the zone mix.
        int rgba_Rz = rgba_Ra > 0 ? -1 : 0;
        int rgba_Gz = rgba_Ga > 0 ? -1 : 0;
        int rgba_Bz = rgba_Ba > 0 ? -1 : 0;
        int rgba_Az = rgba_Aa > 0 ? -1 : 0;
        
        int w = tex_size.x;
        int h = tex_size.y;
        
        BakedMaskPixmap = new Pixmap<Color32>(w, h);
        var BakedZonePixmap = new Pixmap<Color32>(w, h);
        
        timer = Time.realtimeSinceStartup;
        
        Pixmap<Color32> mask = (Pixmap<Color32>) deriv_tex;

        measure_info += "Resize" + p_scale + " " + w + "x" + h + " = " + (Time.realtimeSinceStartup - timer) + "; ";

        int mask_w = mask.w;
        int mask_h = mask.h;

        float scale_w = (float) mask_w / w;
        float scale_h = (float) mask_h / h;

        int den = settings.TileSize - 1;
        // Tiles overlap by one pixel, so the grid has (size + 1) / (tile size - 1) + 1 cells per
        // axis. For example, 300 pixels with a tile size of 65 gives 301 / 64 + 1 = 5.
        var nonempty_tiles = new Pixmap<bool>((w + 1) / den + 1, (h + 1) / den + 1);
        
        // Distance-field step per canvas pixel as a byte fraction, doubled; its inverse becomes
        // the ramp slope, and each cutoff moves from 0.5 by its offset times half a step.
        float mask_dr = (MaskDFSize.Div(tex_size) / 255f).magnitude * 2;
        float mask_dx = 1f / mask_dr;
        float mask_dy = -mask_dr * 0.5f;

        float mpos = 0.5f + settings.BakeCutoffLevelOffset.x * mask_dy;
        float ppos = 0.5f + settings.BakeCutoffLevelOffset.y * mask_dy;
        float rpos = 0.5f + settings.BakeCutoffLevelOffset.z * mask_dy;
        float gpos = 0.5f + settings.BakeCutoffLevelOffset.w * mask_dy;

        Pixmap<Color32> mask_resampled = ConservativePixmaps32.Resample(mask, 1 / scale_w, 1 / scale_h, postscale_alpha: false);
        
        timer = Time.realtimeSinceStartup;

        int mpos_i = (int) (mpos * 255);
        int ppos_i = (int) (ppos * 255);
        int rpos_i = (int) (rpos * 255);
        int gpos_i = (int) (gpos * 255);
        int reverse_dx = Mathf.RoundToInt(mask_dx);
        int reverse_dx2 = Mathf.Max(reverse_dx, 1); // Mul capacity requirement
        // The upper bound keeps each ramp product within a byte. For example, a step of 0.1 gives
        // a slope of 10 and a cutoff of 127, so the bound is 127 + 25 - 1 = 151. A value of 130
        // maps to 30, 151 maps to 240, and 152 or more maps to 255. A slope that rounds to zero
        // gives a bound of cutoff + 254 and maps every in-between value to 0.
        int mpos_i2 = mpos_i + 255 / reverse_dx2 - 1; // Check overflow
        int ppos_i2 = ppos_i + 255 / reverse_dx2 - 1; // Check overflow
        int rpos_i2 = rpos_i + 255 / reverse_dx2 - 1; // Check overflow
        int gpos_i2 = gpos_i + 255 / reverse_dx2 - 1; // Check overflow
        
        var mask_pixels = mask_resampled.pixels;
        var baked_pixels = BakedMaskPixmap.pixels;
        var zone_pixels = BakedZonePixmap.pixels;
        int count = mask_resampled.count;
        for (int off = 0; off < count; off++) {
            Color32 color = mask_pixels[off];
            
            int cr = color.r;
            int cg = color.g;
            int cb = color.b;
            int ca = color.a;
            
            cr = cr <= mpos_i ? 0 : cr > mpos_i2 ? 255 : (cr - mpos_i) * reverse_dx;
            cg = cg <= ppos_i ? 0 : cg > ppos_i2 ? 255 : (cg - ppos_i) * reverse_dx;
            cb = cb <= rpos_i ? 0 : cb > rpos_i2 ? 255 : (cb - rpos_i) * reverse_dx;
            ca = ca <= gpos_i ? 0 : ca > gpos_i2 ? 255 : (ca - gpos_i) * reverse_dx;

            color.r = (byte) cr;
            color.g = (byte) cg;
            color.b = (byte) cb;
            color.a = (byte) ca;

            cr = cr & rgba_Rz;
            cg = cg & rgba_Gz;
            cb = cb & rgba_Bz;
            ca = ca & rgba_Az;
            
            // The mask image stores the remapped channels before the invisible-colour masking.
            baked_pixels[off] = color;
            
            int zone_r, zone_g, zone_b, zone_a;
            // Layers are mixed as A over B over R or G. Each blend (x*a + y*(255 - a) + 255) >> 8
            // is a rounded division by 256, since shifts bind looser than addition. For example, A
            // = 200, B = 100 and a = 128 give 38555 >> 8 = 150.
            if(ca == 255) {
                zone_a = 255;
                zone_r = rgba_Ar;
                zone_g = rgba_Ag;
                zone_b = rgba_Ab;
            }
            else if(ca != 0) {
                int rg_i = 255-ca;
                zone_a = rgba_Aa * ca + cb * rg_i + 255 >> 8;
                zone_r = rgba_Ar * ca + rgba_Br * rg_i + 255 >> 8;
                zone_g = rgba_Ag * ca + rgba_Bg * rg_i + 255 >> 8;
                zone_b = rgba_Ab * ca + rgba_Bb * rg_i + 255 >> 8;
                
                if(zone_a != 255) {
                    cb = zone_a;
                    rg_i = 255-cb;
                    // Whichever of the red and green channels is stronger picks the colour that
                    // shows beneath.
                    if(cr >= cg) {
                        zone_a = rgba_Ra * rg_i + zone_a * cb + 255 >> 8;
                        zone_r = rgba_Rr * rg_i + zone_r * cb + 255 >> 8;
                        zone_g = rgba_Rg * rg_i + zone_g * cb + 255 >> 8;
                        zone_b = rgba_Rb * rg_i + zone_b * cb + 255 >> 8;
                    }
                    else {
                        zone_a = rgba_Ga * rg_i + zone_a * cb + 255 >> 8;
                        zone_r = rgba_Gr * rg_i + zone_r * cb + 255 >> 8;
                        zone_g = rgba_Gg * rg_i + zone_g * cb + 255 >> 8;
                        zone_b = rgba_Gb * rg_i + zone_b * cb + 255 >> 8;
                    }
                }
            }
            else if(cb == 255) {
                zone_a = 255;
                zone_r = rgba_Br;
                zone_g = rgba_Bg;
                zone_b = rgba_Bb;
            }
            else if(cb != 0) {
                int rg_i = 255-cb;
                if(cr >= cg) {
                    zone_a = rgba_Ra * rg_i + rgba_Ba * cb + 255 >> 8;
                    zone_r = rgba_Rr * rg_i + rgba_Br * cb + 255 >> 8;
                    zone_g = rgba_Rg * rg_i + rgba_Bg * cb + 255 >> 8;
                    zone_b = rgba_Rb * rg_i + rgba_Bb * cb + 255 >> 8;
                }
                else {
                    zone_a = rgba_Ga * rg_i + rgba_Ba * cb + 255 >> 8;
                    zone_r = rgba_Gr * rg_i + rgba_Br * cb + 255 >> 8;
                    zone_g = rgba_Gg * rg_i + rgba_Bg * cb + 255 >> 8;
                    zone_b = rgba_Gb * rg_i + rgba_Bb * cb + 255 >> 8;
                }
            }
            else if(cr != 0) {
                zone_a = rgba_Ra;
                zone_r = rgba_Rr;
                zone_g = rgba_Rg;
                zone_b = rgba_Rb;
            }
            else {
                zone_a = rgba_Ga * cg + 255 >> 8;
                zone_r = rgba_Gr;
                zone_g = rgba_Gg;
                zone_b = rgba_Gb;
            }

            color.r = (byte) zone_r;
            color.g = (byte) zone_g;
            color.b = (byte) zone_b;
            color.a = (byte) zone_a;
            
            zone_pixels[off] = color;
        }
        
        measure_info += "Zone" + p_scale + " = " + (Time.realtimeSinceStartup-timer) + "; ";

        // Every grid cell is marked, so every tile of the canvas ends up allowed.
        nonempty_tiles.Fill(true);

        AllowedTiles = new Dictionary<Vector2i, bool>();
        for(int y = 0; y < nonempty_tiles.h; y++) {
        for(int x = 0; x < nonempty_tiles.w; x++) {
            if(nonempty_tiles[x, y])
                AllowedTiles[new Vector2i(x, y)] = true;
        }
        }
        
        timer = Time.realtimeSinceStartup;
        
        _BakedMaskTexture = MakeBakedTex(BakedMaskPixmap, false, false);
        _BakedZoneTexture = MakeBakedTex(BakedZonePixmap, false, false);
        
        measure_info += "TexturesUpload = " + (Time.realtimeSinceStartup - timer) + "; ";
    }

    /// <summary>
    /// Uploads a pixmap as an RGBA32 texture. A false readable flag frees the CPU copy after Apply.
    /// Clamping prevents samples from wrapping at the zone edges.
    /// </summary>
    static Texture2D MakeBakedTex(Pixmap<Color32> pm, bool mipmap, bool readable) {
        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

        Texture2D tex = new Texture2D(pm.w, pm.h, TextureFormat.RGBA32, mipmap).MarkGC();
        tex.SetPixels32(pm.pixels);
        tex.Apply(mipmap, !readable);

        tex.filterMode = settings.PaintingFilterMode;
        tex.wrapMode = TextureWrapMode.Clamp;
        
        return tex;
    }

    static Texture2D MakeBakedTex(int w, int h, byte[] bytes, bool mipmap, bool readable) {
        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        
        Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, mipmap).MarkGC();
        tex.LoadRawTextureData(bytes);
        tex.Apply(mipmap, !readable);
        
        tex.filterMode = settings.PaintingFilterMode;
        tex.wrapMode = TextureWrapMode.Clamp;
        
        return tex;
    }
    
    /// <summary>
    /// Releases everything the component built, including the painting texture and, if asked, the
    /// contour metadata; brush collections registered for this drawable are cleared first.
    /// </summary>
    public void Dispose(bool clear_deriv_info = false) {
        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        if (settings != null) {
            settings.ClearBrushCollections(this);
        }

        if (clear_deriv_info) {
            deriv_info = null;
        }
        
        _trajectory_smoother = null;
        AllowedTiles = null;
        NonemptyTiles = null;
        PaintingShader = null;
        FillingShader = null;

        _PaintingMaterial = _PaintingMaterial.Dispose();

        if (_painter != null) _painter.Dispose();
        _painter = null;
        
        _canvas_coodrsys = _canvas_coodrsys.Dispose();

        _DrawingZoneMaterial = _DrawingZoneMaterial.Dispose();
        _DrawingZone = _DrawingZone.Dispose();
        LoadedUserTextureMaterial = LoadedUserTextureMaterial.Dispose();
        DebugTilesMaterial = DebugTilesMaterial.Dispose();

        BakedMaskPixmap = null;
        _BakedMaskTexture = _BakedMaskTexture.Dispose();
        _BakedZoneTexture = _BakedZoneTexture.Dispose();

        _PaintingPixmap = null;
        PaintingTexture = PaintingTexture.Dispose();
    }
    
    /// <summary>
    /// A lighter teardown for a normal template without a shown saved painting. It keeps the
    /// painting material, the painting texture and the baked mask texture, but drops the painter,
    /// the canvas, the zone and the baked zone texture.
    /// </summary>
    public void MakeUndrawable() {
        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        if (settings != null) {
            settings.ClearBrushCollections(this);
        }

        DebugTilesMaterial = DebugTilesMaterial.Dispose();

        if (!HasTemplate || deriv_info.ReproductionMode) {
            return;
        }

        if (LoadedUserTextureMaterial != null) {
            return;
        }
        
        _trajectory_smoother = null;
        AllowedTiles = null;
        NonemptyTiles = null;
        PaintingShader = null;
        FillingShader = null;
        
        if (_painter != null) _painter.Dispose();
        _painter = null;
        
        _canvas_coodrsys = _canvas_coodrsys.Dispose();

        _DrawingZoneMaterial = _DrawingZoneMaterial.Dispose();
        _DrawingZone = _DrawingZone.Dispose();

        BakedMaskPixmap = null;
        _BakedZoneTexture = _BakedZoneTexture.Dispose();

        _PaintingPixmap = null;
    }

 
    /// <summary>
    /// Returns to the initial state: disposes everything, shows the template material again and
    /// clears all progress and fade flags. The renderer is re-enabled if drawing was on, since the
    /// fade may have hidden it. Source contours are left untouched.
    /// </summary>
    public void Reset() {
        if (deriv_info.UseSource) {
            return;
        }

        Dispose();
        
        GetComponent<Renderer>().sharedMaterial = deriv_info.DstMat;
        Completeness = 0f;
        IsComplete = false;
        CompletenessIsCalculated = false;
        NextOnComplete = false;
        ContourWeight = 0;
        ContourCount = 0;
        AverageColor = Color.clear;
        FadeAlpha = 0;
        FadeDirection = 0;
        CameraSizeInitialized = false;
        IgnoreContourRadius = false;
        startedOnWidget = false;
        LastMousePressTime = 0;
        
        if (_DrawingEnabled) {
            GetComponent<Renderer>().enabled = true;
        }
        _DrawingEnabled = false;
        WasLoadedFromSave = false;
        
        LoadUserDataAtStart = false;
        PaintingTexture = null;
        LoadedUserTextureMaterial = null;
        
        var auto_aa = GetComponent<AntialiasUpdater>();
        if (auto_aa != null) {
            Destroy(auto_aa);
        }
    }
    
    void UnloadUnusedSrc() {
        deriv_info.SrcMat = null;
        deriv_info.SrcTexInfo = null;
    }

    /// <summary>
    /// Deletes every file under the temporary folder but keeps the directories.
    /// </summary>
    public static void TemporarySaves_Clear() {
        string root_path = Application.persistentDataPath + "/" + SavePath_Temporary;

        if (!System.IO.Directory.Exists(root_path)) {
            return;
        }
        var files = System.IO.Directory.GetFiles(root_path, "*", SearchOption.AllDirectories);
        foreach (var file in files) {
            System.IO.File.Delete(file);
        }
    }

    /// <summary>
    /// Moves each temporary file to the same relative path under the final folder, replacing any
    /// existing file, so LoadUserPainting picks it up afterwards.
    /// </summary>
    public static void TemporarySaves_MakeFinal() {
        string root_path = Application.persistentDataPath + "/" + SavePath_Temporary;

        if (!System.IO.Directory.Exists(root_path)) {
            return;
        }

        string sv_path = Application.persistentDataPath + "/" + SavePath_Final;
        
        var files = System.IO.Directory.GetFiles(root_path, "*", SearchOption.AllDirectories);
        foreach (var file in files) {
            string dst = sv_path + file.Substring(root_path.Length);
            string dir = System.IO.Path.GetDirectoryName(dst);
            if (!System.IO.Directory.Exists(dir)) {
                System.IO.Directory.CreateDirectory(dir);
            }
            
            if (System.IO.File.Exists(dst)) {
                System.IO.File.Delete(dst);
            }
            System.IO.File.Move(file, dst);
        }
    }

    
    /// <summary>
    /// A template saves under its source path. Free paintings save under a shared folder, or under
    /// the source path joined to the object name with an underscore. For example, SrcPath "a/b" and
    /// name "X" give SavedTextures/a/b_X.painting below the persistent data path.
    /// </summary>
    string UserPaintingSavePath(string superdir) {
        string rel_path;
        if (HasTemplate) {
            rel_path = deriv_info.SrcPath;
        }
        else {
            rel_path = (SaveTilesGlobal ? "GlobalTiles/" : deriv_info.SrcPath + "_") + name;
        }
        
        rel_path = superdir + "/" + rel_path;
        return Application.persistentDataPath + "/" +  rel_path + ".painting";
    }
    
    /// <summary>
    /// Load previously saved user drawing
    /// </summary>
    void LoadUserPainting(bool makeNoLongerReadable = false) {
        if (deriv_info.ReproductionMode) {
            return;
        }
        
        if (UserPaintingExists) {
            return;
        }

        if (NonemptyTiles == null) {
            NonemptyTiles = new Dictionary<Vector2i, bool>();
        }

        string load_path = UserPaintingSavePath(SavePath_Final);
        if (System.IO.File.Exists(load_path)) {
            
            using var fs = System.IO.File.OpenRead(load_path);
            var stream = new System.IO.BinaryReader(fs);
           
            if (HasTemplate) {
                // Template layout: tile size, nonempty tile count and int16 coordinates, int16
                // width and height, a format tag, the pixel bytes, then ContourCount and the
                // packed average colour.
                _TileSize = stream.ReadInt32();

                int nonempty_count = stream.ReadInt32();
                for (int i = 0; i < nonempty_count; i++) {
                    int x = stream.ReadInt16();
                    int y = stream.ReadInt16();
                    NonemptyTiles[new Vector2i(x, y)] = true;
                }
                
                int w = stream.ReadInt16();
                int h = stream.ReadInt16();
                // 0x4444 = TextureFormat.RGBA4444, otherwise TextureFormat.RGBA32
                int type = stream.ReadInt32();
                byte[] pm_bytes;
                TextureFormat pm_fmt;
                if (type == 0x4444) {
                    pm_fmt = TextureFormat.RGBA4444;
                    pm_bytes = stream.ReadBytes(w * h * 2);
                }
                else  {
                    pm_fmt = TextureFormat.RGBA32;
                    pm_bytes = stream.ReadBytes(w * h * 4);
                }
                
                // The readable path fills the pixmap and uploads it. Otherwise the bytes go into a
                // texture with no CPU copy, which cannot be painted on further.
                if (!makeNoLongerReadable) {
                    _PaintingPixmap = new Pixmap<Color32>(w, h);
                    _PaintingPixmap.FromBytes(pm_bytes, pm_fmt);
                    UpdatePaintingTexture();
                }
                else {
                    var tex = new Texture2D(w, h, pm_fmt, false).MarkGC();
                    tex.LoadRawTextureData(pm_bytes);
                    tex.Apply(false, true);
                    tex.wrapMode = TextureWrapMode.Clamp;
                    PaintingTexture = tex;
                }
                ContourCount = stream.ReadInt32();
                AverageColor = ColorExt.FromRGBA(stream.ReadInt32());
            }
            else {
                // The canvas transform and tile size come from the file before the painter is
                // created, so new tiles use the saved frame and tile size.
                _canvas_coodrsys = new GameObject("CanvasCoordSystem");
                Transform tfm = _canvas_coodrsys.transform;
                tfm.parent = transform;

                float px = stream.ReadSingle();
                float py = stream.ReadSingle();
                float pz = stream.ReadSingle();
                float sx = stream.ReadSingle();
                float sy = stream.ReadSingle();
                float sz = stream.ReadSingle();
                
                tfm.localRotation = Quaternion.identity;
                tfm.localPosition = new Vector3(px, py, pz);
                tfm.localScale = new Vector3(sx, sy, sz);
                _TileSize = stream.ReadInt32();

                painter.Begin();
                
                int tile_count = stream.ReadInt32();
                for (int i = 0; i < tile_count; i++) {
                    int tile_x = stream.ReadInt16();
                    int tile_y = stream.ReadInt16();
                    
                    int w = stream.ReadInt16();
                    int h = stream.ReadInt16();
                    int type = stream.ReadInt32();
                    // Tiles are always written at 32 bits with scale 1, so four bytes per pixel
                    // are read whatever the tag says.
                    byte[] pm_bytes = stream.ReadBytes(w*h*4);
                    
                    // pm_bytes is declared inside the loop, so each delegate captures its own
                    // tile's bytes.
                    painter.TileAction(tile_x, tile_y, delegate (CanvasPainter.TextureTile tile) {
                        tile.pixmap.FromBytes(pm_bytes, 0, TextureFormat.RGBA32);
                    });
                }

                painter.End();
            }

            stream.Close();
            
            WasLoadedFromSave = true;
        }
    }

    /// <summary>
    /// Writes to the temporary folder in the layout that LoadUserPainting reads. It returns without
    /// writing in reproduction mode or when no painting exists.
    /// </summary>
    void SaveUserPainting() {
        if (deriv_info.ReproductionMode) {
            return;
        }
        
        if (!UserPaintingExists) {
            return;
        }

        var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        string save_path =  UserPaintingSavePath(SavePath_Temporary);
        
        var saveDir = System.IO.Path.GetDirectoryName(save_path);
        if (!System.IO.Directory.Exists(saveDir)) {
            System.IO.Directory.CreateDirectory(saveDir);
        }
        var fs = System.IO.File.Create(save_path);
        var stream = new System.IO.BinaryWriter(fs);

        if (HasTemplate) {
            stream.Write(TileSize);
            
            stream.Write(NonemptyTiles.Count);
            foreach(var kv in NonemptyTiles) {
                var xy = kv.Key;
                stream.Write((short) xy.x);
                stream.Write((short) xy.y);
            }

            // The scale is capped at 1, so a save is never larger than the pixmap.
            float scale = SaveScale * settings.SaveScale * FinalSpatialResolution;
            scale = Mathf.Min(scale, 1);

            // Where the baked mask's red channel is set, white scaled by FillingAlphaMax is
            // blended under the painted pixel. For example, an empty pixel with mask 255 and max 1
            // becomes opaque white, and an opaque painted pixel keeps its colour. All intermediate
            // products stay within int range.
            if (BakedMaskPixmap != null) {
                var argb32 = PaintingPixmap.pixels;
                var baked_mask_argb32 = BakedMaskPixmap.pixels;
                int count = PaintingPixmap.count;
                // A scratch pixmap is taken and released back after it has been written.
                var output = ConservativePixmaps32.Take(PaintingPixmap.w, PaintingPixmap.h);
                var output_argb32 = output.pixels;

                bool apply_mask_colors = FillingAlphaMax > 0;
                
                for (int p_off = 0; p_off < count; p_off++) {
                    Color32 color = argb32[p_off];

                    int mask = baked_mask_argb32[p_off].r;

                    int src_a = color.a;
                    if (apply_mask_colors && mask != 0) {
                        int ss0 = 255 * src_a;
                        int ss1 = (int) (mask * FillingAlphaMax) * (255 - src_a);
                        int ss = 255 * ss1;
                        src_a = ss0 + ss1;
                        
                        color.r = (byte) ((color.r * ss0 + ss) / src_a);
                        color.g = (byte) ((color.g * ss0 + ss) / src_a);
                        color.b = (byte) ((color.b * ss0 + ss) / src_a);
                        color.a = (byte) (src_a / 255);
                    }
                    output_argb32[p_off] = color;
                }
            
                WritePixmap(stream, output, scale, settings.SaveHalfDepth, settings.SaveDither, save_path);
            
                ConservativePixmaps32.Release(output);
            }
            else {
                WritePixmap(stream, PaintingPixmap, scale, settings.SaveHalfDepth, settings.SaveDither, save_path);
            }
            
            stream.Write(ContourCount);
            stream.Write(AverageColor.ToRGBA());
        }
        else {
            // Free-painting layout: canvas position and scale as six floats, tile size, tile
            // count, then for each tile its int16 coordinates and 32-bit pixels.
            Transform tfm = canvas_coodrsys.transform;
            
            stream.Write(tfm.localPosition.x);
            stream.Write(tfm.localPosition.y);
            stream.Write(tfm.localPosition.z);
            stream.Write(tfm.localScale.x);
            stream.Write(tfm.localScale.y);
            stream.Write(tfm.localScale.z);

            stream.Write(TileSize);
            
            stream.Write(painter.Tiles.Count);
            foreach(var kv in painter.Tiles) {
                var xy = kv.Key;
                stream.Write((short) xy.x);
                stream.Write((short) xy.y);
                
                CanvasPainter.TextureTile tile = kv.Value;
                WritePixmap(stream, tile.pixmap, 1, false, false, save_path);
            }
        }

        stream.Close();
    }

    /// <summary>
    /// Writes int16 width and height, a format tag and the pixel bytes. Below scale 1 the image is
    /// resampled to a new pixmap first. The loader treats any tag other than 0x4444 as 32-bit.
    /// </summary>
    private void WritePixmap(System.IO.BinaryWriter bin_stream, Pixmap<Color32> pm, float scale, bool half_depth, bool dither, string path) {
        
        if (scale < 1) {
            pm = ConservativePixmaps32.Resample(pm, scale, scale, true);
        }
        
        bin_stream.Write((short) pm.w);
        bin_stream.Write((short) pm.h);
        if (!half_depth) {
            bin_stream.Write(0x8888);
            bin_stream.Write(pm.ToBytes());
        }
        else {
            bin_stream.Write(0x4444);
            // Without resampling the pixmap is copied, so dithering never changes the live
            // painting.
            if (scale >= 1) {
                pm = pm.Copy();
            }
            if (dither) {
                pm.FloydSteinberg(Color32Palette.RGBA4444);
            }
            bin_stream.Write(pm.ToBytes(TextureFormat.RGBA4444));
        }
    }
    
    public bool PaintPath_HasOrder {
        get {
            return !string.IsNullOrEmpty(PaintPath_Order);
        }
    }
    
    public string PaintPath_Order;
    
    /// <summary>
    /// Parses PaintPath_Order into signed, 1-based path indices. Digits accumulate, '-' flips the
    /// sign, '+' is ignored, and any other character ends a number. Zero and out-of-range numbers
    /// are dropped. For example, "1,-3 2" with three paths yields 1, -3 and 2.
    /// </summary>
    public IEnumerable<int> PaintPath_Indices() {
        var meta = deriv_info.Metadata;
        if (meta == null) {
            yield break;
        }
        var paint_paths = meta.PaintPaths;
        if (paint_paths == null) {
            yield break;
        }
        if (paint_paths.Count == 0) {
            yield break;
        }
        
        int read = 0;
        int sign = 1;
        for (int i = 0; i < PaintPath_Order.Length; i++) {
            var c = PaintPath_Order[i];
            if (c == '-') {
                sign = -sign;
            }
            else if (c == '+') {
                continue;
            }
            else if (c >= '0' && c <= '9') {
                read = read * 10  + (c - '0');
            }
            else {
                if (read != 0 && read <= paint_paths.Count) {
                    yield return read*sign;
                }
                sign = 1;
                read = 0;
            }
        }

        if (read != 0 && read <= paint_paths.Count) {
            yield return read*sign;
        }
    }
    
    void OnDrawGizmosSelected() {
        DrawPaintPathGizmo();
    }
    
    /// <summary>
    /// Draws every paint path faintly, then the ordered paths solid; a negative index draws that
    /// path reversed. Path points are normalized to the zone rect.
    /// </summary>
    void DrawPaintPathGizmo() {
        var meta = deriv_info.Metadata;
        if (meta == null) {
            return;
        }
        var paint_paths = meta.PaintPaths;
        if (paint_paths == null) {
            return;
        }
        if (paint_paths.Count == 0) {
            return;
        }
        
        var dzone = transform;
        var f = DrawingZoneFullRect;
        
        var mat = dzone.localToWorldMatrix;
        
        var c0 = Color.red.SetA(0.35f);
        var c1 = Color.green.SetA(0.35f);
        for (int i = 0; i < paint_paths.Count; i++) {
            var pp = paint_paths[i];
            DrawPaintPathGizmo(f, mat, c0, c1, pp, 1);
        }
        
        c0 = Color.red;
        c1 = Color.green;
        foreach (var x in PaintPath_Indices()) {
            int pp_i = Mathf.Abs(x) - 1;
            int sign = Math.Sign(x);
            var pp = paint_paths[pp_i];
            DrawPaintPathGizmo(f, mat, c0, c1, pp, sign);
        }
    }
    
    /// <summary>
    /// Each segment's hue moves from c0 to c1 along the path, forced to full saturation and value.
    /// The first point only seeds prev, except that a one-point path is drawn as a cube.
    /// </summary>
    void DrawPaintPathGizmo(Rect r, Matrix4x4 m, Color c0, Color c1, PaintPath path, int point_direction = 1, int point_id_offset = 0) {
        Vector2 size = r.size();
        Vector2 min = r.min();
        int pc = path.Points.Count;
        var prev = Vector3.zero;

        var local_matrix = Gizmos.matrix;
        Gizmos.matrix = m;
        
        for (int i = 0; i < pc; i++) {
            float k = ((i+1f)/pc);
            int pi = point_direction >= 0 ? i : (pc-1) - i;
            var p_2d = path.Points[(point_id_offset + pi) % pc];
            Vector3 point = Vector2.Scale(p_2d, size) + min;
            
            if (i != 0 || pc == 1) {
                var hsv = (ColorHSV) Color.Lerp(c0, c1, k);
                hsv.s = 1;
                hsv.v = 1;
                
                Gizmos.color = (Color) hsv;
                
                if (pc == 1) {
                    Gizmos.DrawCube(point, Vector3.one);
                    Gizmos.DrawWireCube(point, Vector3.one);
                }
                else {
                    Gizmos.DrawLine(prev, point);
                }
            }
            
            prev = point;
        }

        Gizmos.matrix = local_matrix;
    }
    
    /// <summary>
    /// Starts at most one worker, and only for a normal template with a reference map. The tile
    /// list is a new list, but the tiles and the pixmap's pixel array are shared, so the worker
    /// writes straight into PaintingPixmap.
    /// </summary>
    void StartProcessingThread() {

        if (!HasTemplate) {
            return;
        }
        
        if (deriv_info.ReproductionMode) {
            return;
        }

        if (deriv_info.Metadata == null) {
            return;
        }
        
        if (deriv_info.Metadata.RefMap == null) {
            return;
        }

        if (processingState != null) {
            return;
        }
        
        processingState = new ProcessingState();
        processingState.enabled = true;
        processingState.done = false;
        
        processingState.tiles = new List<CanvasPainter.TextureTile>(painter.Tiles.Values);
        processingState.tile_size = painter.TileSize;
        
        processingState.dst_w = PaintingPixmap.w;
        processingState.dst_h = PaintingPixmap.h;
        processingState.dst_pixels = PaintingPixmap.pixels;
        processingState.msk_pixels = BakedMaskPixmap != null ? BakedMaskPixmap.pixels : null;
        ContourRefMap refmap = deriv_info.Metadata.RefMap;
        processingState.ref_w = refmap.w;
        processingState.ref_h = refmap.h;
        processingState.ref_pixels = refmap.pixels;
        
        ThreadPool.QueueUserWorkItem(ProcessingThread_MainLoop, processingState);
    }
    
    /// <summary>
    /// The worker sees the cleared flag and exits without setting done, and its state is no longer
    /// reachable from here.
    /// </summary>
    void StopProcessingThread() {
        if (processingState == null) {
            return;
        }

        processingState.enabled = false;
        processingState = null;
    }
    ProcessingState processingState;
    /// <summary>
    /// Holds a worker's inputs and results. The two volatile flags carry the stop request and the
    /// completion signal between threads.
    /// </summary>
    class ProcessingState {
        public volatile bool enabled;
        public volatile bool done;
        
        public List<CanvasPainter.TextureTile> tiles;
        public int tile_size;
        
        public int dst_w;
        public int dst_h;
        public Color32[] dst_pixels;
        public Color32[] msk_pixels;
        
        public int ref_w;
        public int ref_h;
        public int[] ref_pixels;
        
        public long sumRA, sumGA, sumBA, sumA;
        public int ref_count;
        public Dictionary<Vector2i, bool> NonemptyTiles;
    }
    /// <summary>
    /// Copies each tile into the pixmap, clipped to the pixmap bounds and with alpha limited by the
    /// mask's green channel. It sums the alpha-weighted colour, counts the reference contour ids
    /// under opaque pixels and records which tiles hold paint. It returns early whenever the run
    /// flag is cleared.
    /// </summary>
    void ProcessingThread_MainLoop(object obj) {
        ProcessingState state = obj as ProcessingState;
        
        int den = state.tile_size-1;
        int w = state.dst_w;
        int h = state.dst_h;
        var argb32 = state.dst_pixels;
        var flag_pixels = state.msk_pixels;
        bool do_mask = flag_pixels != null;
        
        long sumRA = 0, sumGA = 0, sumBA = 0, sumA = 0;
        int ref_w = state.ref_w;
        int ref_h = state.ref_h;
        var ref_pixels = state.ref_pixels;
        var ref_accounted = new bool[ref_pixels.Length];
        int ref_count = 0;
        
        var addRef = new Action<int>(rc_id => {
            if (ref_accounted[rc_id]) return;
            ref_count++;
            ref_accounted[rc_id] = true;
        });
        
        var prev_tiles = new Pixmap<bool>(((w + 1) / den) + 1, ((h + 1) / den) + 1);
        
        for (int i = 0; i < state.tiles.Count; i++) {
            CanvasPainter.TextureTile tile = state.tiles[i];
            
            if (!state.enabled) {
                return;
            }
            
            if (tile.tx < 0 || tile.tx >= prev_tiles.w) {
                continue;
            }
            if (tile.ty < 0 || tile.ty >= prev_tiles.h) {
                continue;
            }
            
            var tile_w = tile.pixmap.w;
            var tile_pixels = tile.pixmap.pixels;

            var offset_x = tile.tx * den - (int) canvas_offset.x;
            var offset_y = tile.ty * den - (int) canvas_offset.y;
            
            var t_x0 = Mathf.Max(offset_x, 0);
            var t_x1 = Mathf.Min(offset_x + den, w-1);
            var t_y0 = Mathf.Max(offset_y, 0);
            var t_y1 = Mathf.Min(offset_y + den, h-1);
            
            bool nonempty = false;
            bool nonempty_left = false;
            bool nonempty_top = false;
            
            // The loops span tile size pixels per side, including the edge shared with the next
            // tile.
            for (int y = t_y0; y <= t_y1; y++) {
                int yo0 = (y - offset_y) * tile_w - offset_x;
                int dst_off_y = y * w;
                
                for (int x = t_x0; x <= t_x1; x++) {
                    int src_off_xy = yo0 + x;

                    Color32 src = tile_pixels[src_off_xy];

                    int dst_off_xy = dst_off_y + x;

                    if (do_mask) {
                        src.a = Math.Min(src.a, flag_pixels[dst_off_xy].g);
                    }
                    
                    // accumulate average color
                    sumRA += src.r * src.a;
                    sumGA += src.g * src.a;
                    sumBA += src.b * src.a;
                    sumA += src.a;

                    // measure completeness
                    if(src.a >= 128) {
                        // Maps canvas pixels to the reference map by integer scaling. For example,
                        // x = 150 on a 300-wide canvas with a 100-wide map gives u = 50. Neighbour
                        // bits add adjacent ids, and addRef counts each id once.
                        int u = (x * ref_w / w);
                        int v = (y * ref_h / h);
                        int deriv_value = ref_pixels[u + v * ref_w];
                        int rc_id = deriv_value & ContourRefMap.BIT_ID_MASK;
                        addRef.Invoke(rc_id);
                        if ((deriv_value & ContourRefMap.BIT_NB0) != 0) {
                            addRef.Invoke(rc_id - 1);
                        }
                        if ((deriv_value & ContourRefMap.BIT_NB1) != 0) {
                            addRef.Invoke(rc_id + 1);
                        }
                        if ((deriv_value & ContourRefMap.BIT_NB2) != 0) {
                            addRef.Invoke(rc_id - ref_w);
                        }
                        if ((deriv_value & ContourRefMap.BIT_NB3) != 0) {
                            addRef.Invoke(rc_id + ref_w);
                        }
                        if ((deriv_value & ContourRefMap.BIT_NB4) != 0) {
                            addRef.Invoke(rc_id - 1 - ref_w);
                        }
                        if ((deriv_value & ContourRefMap.BIT_NB5) != 0) {
                            addRef.Invoke(rc_id - 1 + ref_w);
                        }
                        if ((deriv_value & ContourRefMap.BIT_NB6) != 0) {
                            addRef.Invoke(rc_id + 1 - ref_w);
                        }
                        if ((deriv_value & ContourRefMap.BIT_NB7) != 0) {
                            addRef.Invoke(rc_id + 1 + ref_w);
                        }
                    }

                    // set non-empty flag
                    if (src.a > 0) {
                        nonempty = true;
                        // Paint on a tile's left or top edge also lies in the neighbouring tile.
                        // For column 0, offset_x is -1 and x starts at 0, so index -1 is never
                        // written.
                        if (x == offset_x) {
                            nonempty_left = true;
                        }
                        if (y == offset_y) {
                            nonempty_top = true;
                        }
                    }

                    // write src
                    if (!state.enabled) {
                        return;
                    }
                    argb32[dst_off_xy] = src;
                }
            }

            // check prev tiles
            prev_tiles[tile.tx, tile.ty] = nonempty;
            if (nonempty_left) {
                prev_tiles[tile.tx - 1, tile.ty] = true;
            }
            if (nonempty_top) {
                prev_tiles[tile.tx, tile.ty - 1] = true;
            }
            if (nonempty_left && nonempty_top) {
                prev_tiles[tile.tx - 1, tile.ty - 1] = true;
            }
        }

        state.sumRA = sumRA;
        state.sumGA = sumGA;
        state.sumBA = sumBA;
        state.sumA  = sumA;
        state.ref_count = ref_count;
        
        state.NonemptyTiles = new Dictionary<Vector2i, bool>();
        for (int y = 0; y < prev_tiles.h; y++) {
        for (int x = 0; x < prev_tiles.w; x++) {
            if (prev_tiles[x, y]) { state.NonemptyTiles[new Vector2i(x, y)] = true; }
        }
        }
        
        // Results are published, but done is set only if the run was not cancelled.
        if (!state.enabled) {
            return;
        }
        
        state.done = true;
    }

    /// <summary>
    /// Smooths pointer samples and turns them into a stream of distinct integer pixels. It keeps
    /// the last four points and samples a spline through them, calling the callback only when the
    /// pixel changes.
    /// </summary>
    class TrajectorySmoother {
        public Vector3 p0;
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 p3;
        public bool previous_data;

        Vector2i last;
        SplineInterpolator splin;

        public float tau = 0.5f;

        /// <summary>
        /// NewPoint replaces tau from the settings on each call, so this value holds only until
        /// then.
        /// </summary>
        public TrajectorySmoother(float tau = 0f) {
            this.tau = Mathf.Clamp01(tau);
            splin = new SplineInterpolator(SplineType.Hermite);
            splin.tension = 0f;
            splin.bias = 0f;
        }

        public void NewPoint(Vector3 p, float accuracy, Action<Vector2i, bool> callback, bool ignore_tau = false) {
            var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
            tau = s.MarkerTau;
            // Tau becomes per-frame by dividing by the frame time, with a floor of 1e-5 seconds.
            tau = tau / Mathf.Max(Time.deltaTime, 1e-5f);
            p.z = 0;

            if (previous_data) {
                float dist_no_tau = s.MarkerDistNoTau;
                float tau_pow = s.MarkerTauPow;

                // smoothing of the new point, weaker for long jumps
                float dist = (p - p3).magnitude;
                float falloff = Mathf.Pow(1f / Mathf.Max(dist / dist_no_tau, 1f), tau_pow);
                float prev_weight = tau / (1 + tau) * (1 - falloff);
                float new_weight = 1 - prev_weight;
                if (!ignore_tau) {
                    p = p * new_weight + p3 * prev_weight;
                }

                p0 = p1;
                p1 = p2;
                p2 = p3;
                p3 = p;

                dist = (p2 - p1).magnitude;
                falloff = Mathf.Pow(1f / Mathf.Max(dist / dist_no_tau, 1f), tau_pow);
                // Reproduction drops the blend and draws straight lines with full tension.
                splin.tension = falloff;
                if (ignore_tau) {
                    splin.tension = 1f;
                }
                splin.spline_type = SplineType.Hermite;
                if (ignore_tau) {
                    splin.spline_type = SplineType.Linear;
                }

                Vector3 dir_start = p1 - p0;
                Vector3 dir_end = p2 - p3;
                Vector3 ext_start = p1 + dir_start;
                Vector3 ext_end = p2 + dir_end;
                float path_length = dir_start.magnitude + dir_end.magnitude + (ext_end - ext_start).magnitude;
                float step = 0.5f;
                // Samples about every half pixel of the estimated length; for example, a length of
                // 3 gives 6 samples.
                int step_count = Mathf.CeilToInt(path_length / step);

                for (int i = 1; i <= step_count; i++) {
                    float t = i / (float) step_count;
                    Vector4 weights = splin[t];
                    p = p0 * weights.x + p1 * weights.y + p2 * weights.z + p3 * weights.w;
                    Vector2i point = (Vector2i) p.To2D();
                    if (point != last) {
                        callback(point, false);
                    }
                    last = point;
                }
            }
            else {
                // The first point fills all four slots, so the next segment starts from it, and it
                // is reported with first_point true.
                p0 = p;
                p1 = p;
                p2 = p;
                p3 = p;
                previous_data = true;
                last = (Vector2i) p.To2D();
                callback(last, true);
            }
        }
    }
}
