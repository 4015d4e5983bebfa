using UnityEngine;
using Beldero.Utils;

/// <summary>
/// Настройки анализа контуров, рисования и сохранения закраски (один объект на сцену)
/// </summary>
public class ContourAnalyzisSettings : MonoBehaviourSingleton<ContourAnalyzisSettings>
{
    /// <summary>
    /// Set by PaintingPerformanceTest: the device was measured
    /// </summary>
    public static bool PerformanceMeasured;
    /// <summary>
    /// Spatial resolution multiplier that keeps painting fast enough on this device
    /// </summary>
    public static float AutoSpatialResolution = 1f;
    /// <summary>
    /// Pixels that can be baked in the allowed time (<= 0: the screen's)
    /// </summary>
    public static float MaxBakingPixels;

    // Analysis of the source (ContourDerivativeInfo compares these to decide a rebuild)
    public float DilationRadius = 1f;
    public float DashMinSize = 1f;
    public float DashScale = 1f;
    public float DashFactor = 1f;
    public int SkeletonMaxResolution = 256;
    public float SkeletonCapResolutionFactor = 1f;
    public bool GenerateDistanceFields = true;
    public float DistanceFieldDownsample = 1f;
    public bool OverwriteTexMat;
    public bool OverwriteMetadata;
    public bool OverwriteMesh;

    // Resolution of the painting: screen pixels per painting pixel
    public float SpatialResolution = 1f;
    public float SpatialResolutionMin = 1f;
    public float SpatialResolutionMax = 4f;
    /// <summary>
    /// Pixels per cm the art is made for (<= 0: no correction by the screen's density)
    /// </summary>
    public float PixelsPerCm = 0f;
    /// <summary>
    /// > 0: the larger side of every painting in pixels
    /// </summary>
    public int DrawableResolutionOverride = 0;
    public int TileSize = 64;
    public FilterMode PaintingFilterMode = FilterMode.Bilinear;
    public bool DebugTiles;

    // Baking of the mask and zone textures from the distance fields
    public bool BakeDistanceFields = true;
    /// <summary>
    /// Cutoff offsets of the R, G, B, A distance fields, in antialiasing widths
    /// </summary>
    public Vector4 BakeCutoffLevelOffset = Vector4.zero;
    /// <summary>
    /// The zone's material: its _ColorR, _ColorG, _ColorB, _ColorA colour the distance fields
    /// </summary>
    public Material DrawingZoneMaterial;
    /// <summary>
    /// The drawable's material while painting (_PaintingTex, _FillingAlpha, _PaintingAlpha)
    /// </summary>
    public Material FillingAndDrawingMaterial;

    // Fading and camera
    public float ZoneFadeDuration = 0.5f;
    public float ZoneFadeDurationArrow = 0.25f;
    public float CameraRelaxationTime = 1f;

    // Completeness
    public bool NonstopCompletenessCalculations;
    public float SufficientCompleteness = 0.9f;
    public float RequiredCompleteness = 0.5f;
    public float ResetCompletenessAt = 0.5f;
    public float DelayBeforeAccept = 0.5f;

    // Marker
    public Color32 MarkerColor = new Color32(255, 0, 0, 255);
    public bool MarkerIsEraser;
    public float MarkerScale = 1f;
    public float EraserScale = 1f;
    /// <summary>
    /// Smoothing of the stroke: the weight of the previous point per second
    /// </summary>
    public float MarkerTau = 0f;
    /// <summary>
    /// Jumps longer than this (in painting pixels) are smoothed less
    /// </summary>
    public float MarkerDistNoTau = 8f;
    public float MarkerTauPow = 1f;

    public CanvasBrushPreset[] BrushPresets = new CanvasBrushPreset[] { new CanvasBrushPreset() };
    public int MarkerBrushPresetID;
    public int EraserBrushPresetID;

    /// <summary>
    /// Smoothing of the stroke speed that drives the brush sound, in frames
    /// </summary>
    public float PaintSoundTau = 4f;
    /// <summary>
    /// Volume per painting pixel of stroke in a frame
    /// </summary>
    public float PaintSoundScale = 0.05f;

    // Saving
    public float SaveScale = 1f;
    public bool SaveHalfDepth;
    public bool SaveDither;

    public CanvasBrushPreset ActiveBrushPreset(bool eraser) {
        int id = eraser ? EraserBrushPresetID : MarkerBrushPresetID;
        return BrushPresets[Mathf.Clamp(id, 0, BrushPresets.Length - 1)];
    }

    /// <summary>
    /// Frees the brushes made for the drawable
    /// </summary>
    public void ClearBrushCollections(ContourDrawable drawable) {
        foreach (CanvasBrushPreset bp in BrushPresets) {
            bp.ClearBrushCollection(drawable);
        }
    }
}
