/*
 * Keeps a brush image, taken from a texture, a pixmap or a default circle, scaled so its longer
 * side equals BrushSize and tinted by BrushColor. Set compares the new inputs with the current
 * ones, Cleanup drops the affected cache parts and UpdateCache rebuilds them. The rebuild
 * resamples the source, makes a texture, writes tinted pixels into CachedPixmap and refreshes the
 * skipmap. When only the color changed, the resized pixmap and texture are kept and only the
 * tinted pixels are recomputed. ConservativePixmaps32 pools pixmaps and byte arrays by requested
 * size and resamples through two pooled work buffers.
 */
using System;

using Beldero.Utils;

using UnityEngine;

public class CanvasPainterBrush
{
  public Texture BrushTexture { get; protected set; }
  public Pixmap<Color32> BrushPixmap { get; protected set; }
  public float BrushSize { get; protected set; }
  public Color32 BrushColor { get; protected set; }

  public Texture CachedTexture { get; protected set; }
  public Pixmap<Color32> CachedPixmap { get; protected set; }
  public SkipmapCache CachedSkipmap { get; protected set; }

  private Pixmap<Color32> OriginalSizePixmap = null;
  private Pixmap<Color32> ResizedPixmap = null;

  private bool CachedTextureMustBeDestroyed;

  public CanvasPainterBrush() {}

  public CanvasPainterBrush(Texture brush, float size, Color32 color)
  {
    Set(brush, size, color);
  }

  public CanvasPainterBrush(Pixmap<Color32> brush, float size, Color32 color)
  {
    Set(brush, size, color);
  }

  /// <summary>
  /// Example: a 64x32 source with BrushSize 16 gives scale 0.25, so Width is 16 and Height is 8.
  /// </summary>
  public float Width {
    get
    {
      if(CachedTexture == null) return 0;
      float sc = BrushSize / Mathf.Max(OriginalSizePixmap.w, OriginalSizePixmap.h);
      return OriginalSizePixmap.w * sc;
    }
  }

  public float Height {
    get
    {
      if(CachedTexture == null) return 0;
      float sc = BrushSize / Mathf.Max(OriginalSizePixmap.w, OriginalSizePixmap.h);
      return OriginalSizePixmap.h * sc;
    }
  }

  public bool Set(Texture brush, float size, Color32 color)
  {
    // A negative size becomes 0, and a zero size with a texture falls back to the texture's longer
    // side: for example, 128x64 gives 128.
    size = Mathf.Max(size, 0);
    if(size == 0 && brush != null) {
      size = Mathf.Max(brush.width, brush.height);
    }
    // Returns false and leaves the cache untouched when source, size and color all match.
    if(BrushTexture == brush && BrushSize == size &&
      BrushColor.SameAs(color)
    ) {
      return false; //nothing ch anged
    }

    var new_size = BrushSize != size;
    // True when source and size are unchanged, so Cleanup keeps the resized pixmap and the
    // texture.
    var only_color_changed = BrushTexture == brush && BrushSize == size;

    Cleanup(only_color_changed, new_size);

    BrushTexture = brush;
    BrushPixmap = null;
    BrushSize = size;
    BrushColor = color;

    UpdateCache(only_color_changed, new_size);

    return true;
  }

  public bool Set(Pixmap<Color32> brush, float size, Color32 color)
  {
    size = Mathf.Max(size, 0);
    if(size == 0 && brush != null) {
      size = Mathf.Max(brush.w, brush.h);
    }
    if(BrushPixmap == brush && BrushSize == size &&
      BrushColor.SameAs(color)
    ) {
      return false; //nothing ch anged
    }

    var new_size = BrushSize != size;
    var only_color_changed = BrushPixmap == brush && BrushSize == size;

    Cleanup(only_color_changed, new_size);

    // Clearing the texture source makes UpdateCache take the pixmap branch.
    BrushTexture = null;
    BrushPixmap = brush;
    BrushSize = size;
    BrushColor = color;

    UpdateCache(only_color_changed, new_size);

    return true;
  }

  /// <summary>
  /// A cached texture is destroyed only if this brush created it. The original-size pixmap is
  /// dropped only on a size change. The tinted pixmap and skipmap are always cleared, so
  /// UpdateCache reallocates them.
  /// </summary>
  private void Cleanup(bool only_color_changed, bool size_changed)
  {
    if(!only_color_changed) {
      if(CachedTextureMustBeDestroyed && CachedTexture != null) {
        GameObject.Destroy(CachedTexture);
      }
      CachedTexture = null;

      if(size_changed) {
        OriginalSizePixmap = null;
      }
      ResizedPixmap = null;
    }
    CachedPixmap = null;
    CachedSkipmap = null;
  }

  private void ResizePixmap()
  {
    // Uniform scale that fits the longer side to BrushSize: 200x100 at size 50 gives min(0.25,
    // 0.5) = 0.25, which yields 50x25.
    float sc = Mathf.Min(BrushSize / OriginalSizePixmap.w, BrushSize / OriginalSizePixmap.h);
    ResizedPixmap = 
      ConservativePixmaps32.Resample(OriginalSizePixmap, sc, sc);
  }

  private void UpdateCache(bool only_color_changed, bool size_changed)
  {
    // Size stays 0 only when no source was given, as after Clear, so no cache is built and Width
    // and Height return 0.
    if(BrushSize == 0) return;
    if(!only_color_changed) {
      if(BrushTexture != null) {
        CachedTexture = BrushTexture;
        // The caller's texture is used directly and never destroyed here; its pixels are obtained
        // by casting it to a pixmap.
        OriginalSizePixmap = (Pixmap<Color32>)CachedTexture;
        ResizePixmap();
        CachedTextureMustBeDestroyed = false;
      } else if(BrushPixmap != null) {
        OriginalSizePixmap = BrushPixmap;
        ResizePixmap();
        CachedTexture = ResizedPixmap.ToTexture(false).MarkGC(true);
        CachedTextureMustBeDestroyed = true;
      } else {
        // default brush
        OriginalSizePixmap = PixmapPainter.CircleBrush(BrushSize, 1);
        ResizedPixmap = OriginalSizePixmap;
        CachedTexture = ResizedPixmap.ToTexture(false).MarkGC(true);
        CachedTextureMustBeDestroyed = true;
      }
    }
    if(size_changed || CachedPixmap == null) {
      CachedPixmap = new Pixmap<Color32>(ResizedPixmap.w, ResizedPixmap.h);
      CachedSkipmap = new SkipmapCache(null, -1, -1);
    }
    var source_pixels = ResizedPixmap.pixels;
    var target_pixels = CachedPixmap.pixels;
    // Each tinted pixel is the resized source pixel combined with BrushColor through Multiply.
    for(var i = 0; i < ResizedPixmap.count; i++) {
      target_pixels[i] = source_pixels[i].Multiply(BrushColor);
    }
    CachedSkipmap.Update(CachedPixmap, 1, 1);
  }

  public void Clear()
  {
    // Resets to no source and size 0, which destroys any texture this brush created and leaves the
    // cache empty.
    Set((Texture)null, 0, (Color32)Color.white);
  }
}

public static class ConservativePixmaps32
{
  /// <summary>
  /// Per-thread argument boxes, reused so that Take and TakeBytes do not allocate a new box on each
  /// call.
  /// </summary>
  [ThreadStatic] private static Boxed<Vector2i> size_arg = null;
  [ThreadStatic] private static Boxed<int> len_arg = null;

  private class Gate : Pool<Pixmap<Color32>>.Gate
  {
    public override Pixmap<Color32> Create(object args = null)
    {
      Vector2i size;
      if(args != null) {
        size = ((Boxed<Vector2i>)args).Value;
      } else {
        // Without arguments a pixmap the size of the screen is created.
        size = new Vector2i(Screen.width, Screen.height);
      }
      var pixmap = new Pixmap<Color32>(size.x, size.y);
      return pixmap;
    }

    public override Pixmap<Color32> Show(Pixmap<Color32> pixmap, object args = null, bool force = false)
    {
      // A pooled pixmap is reused by setting w and h to the request when its buffer is large
      // enough. A smaller buffer is rejected with null unless force is set, in which case the
      // array is replaced.
      if(args != null) {
        var size = ((Boxed<Vector2i>)args).Value;
        var len = size.x * size.y;
        if(pixmap.count < len) {
          if(!force) {
            return null;
          }
          pixmap.pixels = new Color32[len];
        }
        pixmap.w = size.x;
        pixmap.h = size.y;
      }
      return pixmap;
    }
  }

  private static Pool<Pixmap<Color32>> pool = new Pool<Pixmap<Color32>>(
    new Gate(), listName : "ConservativePixmaps32[Color32]"
  );

  public static Pixmap<Color32> Take(int w, int h)
  {
    if(size_arg == null) {
      size_arg = new Boxed<Vector2i>();
    }
    size_arg.Value = new Vector2i(w, h);
    return pool.Take(size_arg);
  }

  public static void Release(Pixmap<Color32> pm)
  {
    pool.Release(pm);
  }

  private class GateBytes : Pool<byte[]>.Gate
  {
    public override byte[] Create(object args = null)
    {
      // New arrays are at least a full RGBA screen, for example 1920x1080x4 = 8294400 bytes, so
      // one array can serve later smaller requests.
      int len = Screen.width * Screen.height * 4;
      if(args != null) {
        len = Math.Max(len, ((Boxed<int>)args).Value);
      }
      var bytes = new byte[len];
      return bytes;
    }

    public override byte[] Show(byte[] bytes, object args = null, bool force = false)
    {
      if(args != null) {
        var len = ((Boxed<int>)args).Value;
        // The returned array can be longer than requested; only a too-short one is rejected or,
        // with force, replaced.
        if(bytes.Length < len) {
          if(!force) {
            return null;
          }
          bytes = new byte[len];
        }
      }
      return bytes;
    }
  }

  private static Pool<byte[]> poolBytes = new Pool<byte[]>(
    new GateBytes(), listName : "ConservativePixmaps32[byte]"
  );

  public static byte[] TakeBytes(int w, int h, int d = 4)
  {
    if(len_arg == null) {
      len_arg = new Boxed<int>();
    }
    // Length is w*h*d, where d defaults to 4 bytes per pixel.
    len_arg.Value = w * h * d;
    return poolBytes.Take(len_arg);
  }

  public static void ReleaseBytes(byte[] bytes)
  {
    poolBytes.Release(bytes);
  }


  public static Pixmap<Color32> Resample(Pixmap<Color32> pm, float xf, float yf, bool ensure_copy = true, bool postscale_alpha = false)
  {
    // Both work buffers get the rounded-up target size: 30x20 scaled by 0.5 gives 15x10, and 31x21
    // gives 16x11.
    Pixmap<Color32> fir = Take(Mathf.CeilToInt(pm.w * xf), Mathf.CeilToInt(pm.h * yf));
    Pixmap<Color32> sec = Take(Mathf.CeilToInt(pm.w * xf), Mathf.CeilToInt(pm.h * yf));
    Pixmap<Color32> res = MagicKernelLite.ResampleConservative(pm, xf, yf, ref fir, ref sec);
    if(ensure_copy) {
      // The result may be one of the pooled buffers, so it is copied before both return to the
      // pool.
      if(res == fir || res == sec) {
        res = res.Copy();
      }
    }
    Release(fir);
    Release(sec);
    return res;
  }
}
