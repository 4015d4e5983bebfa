/*
 * Paints on the CPU: every tile owns a Color32 pixmap that is stamped with the brush and uploaded
 * to its Texture2D. OnPaint turns the canvas position into the brush's top-left blit point and
 * hands it to a PixmapPainter. OnPaintTile then stamps the brush into each touched tile, offset by
 * the tile origin, through per-pixel operations that read static pixel arrays set only for that
 * call. Brush changes are detected by reference comparison before each Begin and Paint. Uploads
 * happen when the base End calls UpdateTile.
 */
using UnityEngine;
using Beldero.Utils;

public class CanvasPainter_CPU : CanvasPainter
{
  /// <summary>
  /// Absolute canvas position of the brush's top-left corner, set in OnPaint and read by
  /// PaintPixmap.
  /// </summary>
  private int abs_blit_x;
  private int abs_blit_y;

  /// <summary>
  /// Eraser mode seen at the previous OnBegin.
  /// </summary>
  private bool prev_eraser_mode;

  protected PixmapPainter pixmap_painter = new PixmapPainter();
  private CanvasPainterBrush PrevBrush;

  // these fields are required to support
  // Brush::ReloadData() runtime modification
  // of Brush::CachedPixmap and Brush::CachedSkipmap
  private Pixmap<Color32> PrevBrush_CachedPixmap;
  private SkipmapCache PrevBrush_CachedSkipmap;

  /// <summary>
  /// Compares by reference, so replacing a brush or its cached pixmap or skipmap resends the brush;
  /// a null brush sends nulls.
  /// </summary>
  private void CheckBrushChanges()
  {
    bool changed = !(PrevBrush == Brush);
    if (!changed && Brush != null) {
      changed |= !(PrevBrush_CachedPixmap == Brush.CachedPixmap);
      changed |= !(PrevBrush_CachedSkipmap == Brush.CachedSkipmap);
    }
    if (changed) {
      PrevBrush = Brush;
      PrevBrush_CachedPixmap = Brush == null ? null : Brush.CachedPixmap;
      PrevBrush_CachedSkipmap = Brush == null ? null : Brush.CachedSkipmap;
      pixmap_painter.SetBrush(PrevBrush_CachedPixmap,
                              PrevBrush_CachedSkipmap);
    }
  }

  public Pixmap<Color32> BakedBrushPixmap {
    get { return pixmap_painter.Brush; }
  }

  public uint[] Skipmap {
    get { return pixmap_painter.Skipmap; }
  }

  public bool IsStroke {
    get { return pixmap_painter.IsStroke; }
  }

  public int BlitX { get { return abs_blit_x; } }
  public int BlitY { get { return abs_blit_y; } }

  public CanvasPainter_CPU() : base() {
    use_pixmap = true;
  }

  protected override void OnBegin()
  {
    CheckBrushChanges();
    if (EraserMode != prev_eraser_mode) {
      // Switching between erasing and painting ends the painter's current stroke.
      pixmap_painter.EndStroke();
    }
    prev_eraser_mode = EraserMode;
  }

  protected override void OnPaint(float fx, float fy)
  {
    CheckBrushChanges();
    if (pixmap_painter.Brush == null) { return; }
    // Rounds to the nearest pixel and centres the brush: fx=10.6 and width 5 give 11-2=9.
    abs_blit_x = Mathf.RoundToInt(fx) - pixmap_painter.Brush.w / 2;
    abs_blit_y = Mathf.RoundToInt(fy) - pixmap_painter.Brush.h / 2;
    pixmap_painter.Move(abs_blit_x, abs_blit_y);
  }

  protected override void OnPaintTile(float fx, float fy, TextureTile tile) {
    int TS = tile.size-1;
    // The negative tile origin is added to abs_blit_x in PaintPixmap: size 64, tx=1 and blit x 70
    // give 70-63=7 within the tile.
    PaintPixmap(tile.pixmap, -tile.tx * TS, -tile.ty * TS);
  }

  protected override void UpdateTile(TextureTile tile)
  {
    // The front Texture2D exists because this painter leaves use_render false.
    tile.pixmap.ToTexture(tile.texture_front_2d);
  }

  protected override void OnEnd()
  {
  }

  protected override void OnDispose()
  {
    pixmap_painter = null;
    PrevBrush = null;
    PrevBrush_CachedPixmap = null;
    PrevBrush_CachedSkipmap = null;
    src_pixels = null;
    dst_pixels = null;
  }

  // pixmap_painter handles move and blit at the _same_
  // time. as we have to blit onto many tiles in different
  // locations, we work around this by manually offsetting
  // the pixmap_painter's internal `blit` coordinates with
  // the tile's origin.
  public void PaintPixmap(Pixmap<Color32> pixmap, int ofsX, int ofsY)
  {
    // just to make sure..
    if (pixmap_painter.Brush == null) { return; }

    // Converts the absolute blit position into this pixmap's local coordinates.
    ofsX += abs_blit_x;
    ofsY += abs_blit_y;
    src_pixels = pixmap_painter.Brush.pixels;
    dst_pixels = pixmap.pixels;
    if (EraserMode) {
      pixmap_painter.Brush.Paint(pixmap, ofsX, ofsY,
                                 PaintOp_Erase, Skipmap);
    }
    else {
      pixmap_painter.Brush.Paint(pixmap, ofsX, ofsY,
                                 PaintOp_AlphaBlend, Skipmap);
    }
    src_pixels = null;
    dst_pixels = null;
  }

  /// <summary>
  /// Static so the operations, which receive only indices, can reach the arrays; PaintPixmap sets
  /// and clears them around each stamp.
  /// </summary>
  internal static Color32[] src_pixels;
  internal static Color32[] dst_pixels;
  /// <summary>
  /// j indexes the brush pixels, i the target pixels; the target alpha is scaled by (255-a)/255, so
  /// a=128 turns 200 into 99 and a=255 clears it.
  /// </summary>
  internal static void PaintOp_Erase(int j, int i) {
    Color32 src = src_pixels[j];
    short a = src.a;
    Color32 dst = dst_pixels[i];
    dst.a = (byte) (a == 255 ? 0 : (dst.a * (255 - a)) / 255);
    dst_pixels[i] = dst;
  }
  /// <summary>
  /// Integer source-over blend with weights 255*src_a and dst_a*(255-src_a); src_a=128 over
  /// dst_a=255 gives 32640 and 32385, alpha 255 and roughly half of each colour.
  /// </summary>
  internal static void PaintOp_AlphaBlend(int j, int i) {
    Color32 src = src_pixels[j];
    short src_a = src.a;
    if (src_a == 255) { dst_pixels[i] = src; } // set directly
    else {
      Color32 dst = dst_pixels[i];
      short dst_a = dst.a;
      int srca255 = 255*src_a;
      int dsta255 = dst_a*(255 - src_a);
      int resa = srca255 + dsta255;
      dst.a = (byte) (resa / 255);
      dst.r = (byte) ((src.r*srca255 + dst.r*dsta255) / resa);
      dst.g = (byte) ((src.g*srca255 + dst.g*dsta255) / resa);
      dst.b = (byte) ((src.b*srca255 + dst.b*dsta255) / resa);
      dst_pixels[i] = dst;
    }
  }
  /// <summary>
  /// Keeps the larger value of each channel independently.
  /// </summary>
  internal static void PaintOp_Max(int j, int i) {
    Color32 src = src_pixels[j];
    Color32 dst = dst_pixels[i];
    dst.r = System.Math.Max(dst.r, src.r);
    dst.g = System.Math.Max(dst.g, src.g);
    dst.b = System.Math.Max(dst.b, src.b);
    dst.a = System.Math.Max(dst.a, src.a);
    dst_pixels[i] = dst;
  }
}
