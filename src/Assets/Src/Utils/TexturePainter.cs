/*
 * Creates a camera object that is aligned to one CanvasPainter texture tile and stays disabled
 * until enabled for a single render. OnPreRender sizes the camera to the tile and fits a shared
 * quad mesh to the camera view in tile-local coordinates. The first render clears to the tile
 * background color with zero alpha. Later renders instead redraw the tile's front texture with
 * point filtering in OnPostRender. painter_gpu then renders the tile, and the component disables
 * itself, so each SetEnabled(true) yields one pass.
 */
using Beldero.Utils;
using Beldero.Utils.Audio;

using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Camera))]
public class TexturePainter : MonoBehaviour
{
  public CanvasPainter_GPU painter_gpu;
  public Camera cam;
  public CanvasPainter.TextureTile tile;

  /// <summary>
  /// Shared by every instance; the material is created on the first Create and the mesh on the
  /// first render.
  /// </summary>
  private static Material solid_material = null;
  private static Mesh mesh = null;
  private bool tex_initialized = false;

  public static TexturePainter Create(CanvasPainter.TextureTile tile = null)
  {
    if(solid_material == null) {
      solid_material = new Material(Shader.Find("Painter/CanvasSolidShader"));
    }
    var go = new GameObject("cam");
    var tp = go.EnsureComponent<TexturePainter>();
    if(tile != null) {
      tp.Init(tile);
    }
    return tp;
  }

  public void Init(CanvasPainter.TextureTile tile)
  {
    tex_initialized = false;
    var tfm = transform;
    tfm.ResetToParent(tile.tfm);
    // Placed at the tile mesh center, one unit back along the tile's local axis.
    tfm.localPosition = tile.mesh.bounds.center + Vector3.back;
    this.tile = tile;

    InitCam();
    SetEnabled(false);
  }

  public void Dispose()
  {
    cam.gameObject.Dispose();
    tile = null;
    painter_gpu = null;
    cam = null;
  }

  public void InitCam()
  {
    cam = gameObject.EnsureComponent<Camera>();
    cam.depth = -10;
    CamSetup();
  }

  private void CamSetup()
  {
    cam.backgroundColor = ((Color)CanvasPainter.TextureTile.BackgroundColor).SetA(0);
    cam.pixelRect = new Rect(0, 0, tile.size, tile.size);
    // orthographicSize is half the view height, so the view spans tile.size units across tile.size
    // pixels: one unit per pixel.
    cam.orthographicSize = tile.size * 0.5f;
    cam.orthographic = true;
    cam.cullingMask = 0;
    cam.clearFlags = CameraClearFlags.Nothing;
  }

  public void SetEnabled(bool state)
  {
    cam.enabled = state;
    this.enabled = state;
    gameObject.SetActive(state);
  }

  private void OnPreRender()
  {
    CamSetup();

    if(mesh == null) {
      mesh = MeshUtils.SpriteMesh(default(Rect));
    }

    // Shifts both corners by (-0.25, 0.25) in tile-local units.
    Vector3 voffset = new Vector3(-0.5f, 0.5f) * 0.5f;
    Vector3 pt0 = ViewPoint(0, 0) + voffset;
    Vector3 pt1 = ViewPoint(1, 1) + voffset;
    Vector2 size = pt1 - pt0;
    Rect rect = new Rect(pt0.x, pt0.y, size.x, size.y);

    mesh.vertices = new[] {
      new Vector3(rect.xMin, rect.yMin),
      new Vector3(rect.xMin, rect.yMax),
      new Vector3(rect.xMax, rect.yMax),
      new Vector3(rect.xMax, rect.yMin)
    };

    // Only the first render clears; later renders keep the target and redraw the front texture
    // instead.
    if(!tex_initialized) {
      cam.clearFlags = CameraClearFlags.Color;
    }
  }

  private Vector3 ViewPoint(float x, float y)
  {
    Vector3 res = cam.ViewportToWorldPoint(new Vector3(x, y));
    return tile.tfm.worldToLocalMatrix.MultiplyPoint3x4(res);
  }

  private void OnPostRender()
  {
    if(tex_initialized) {
      // The filter mode is switched to Point only for this draw and restored afterwards.
      FilterMode fm = tile.texture_front_2d.filterMode;
      tile.texture_front_2d.filterMode = FilterMode.Point;
      solid_material.mainTexture = tile.texture_front_2d;
      solid_material.SetPass(0);
      Graphics.DrawMeshNow(mesh, tile.tfm.localToWorldMatrix);
      tile.texture_front_2d.filterMode = fm;
    }
    if(painter_gpu != null) {
      painter_gpu.OnRender(tile);
    }
    tex_initialized = true;
    // Resets clearing to Nothing and disables the camera, so the next pass needs SetEnabled(true)
    // again.
    cam.clearFlags = CameraClearFlags.Nothing;
    SetEnabled(false);
  }
}
