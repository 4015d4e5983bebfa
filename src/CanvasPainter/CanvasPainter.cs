using UnityEngine;
using System;
using System.Collections.Generic;
using Beldero.Utils;

public abstract class CanvasPainter
{
  // brush can be set anytime at runtime
  public CanvasPainterBrush Brush;

  // range of allowed tile indices
  // null = unlimited
  public Dictionary<Vector2i, bool> AllowedTiles = null;

  /// <summary>
  /// Read by TextureTile.InitTextures only when a tile is created, so subclasses set them in their
  /// constructor; later changes affect new tiles only.
  /// </summary>
  protected bool use_render = false;
  protected bool use_back = false;
  protected bool use_pixmap = false;

  protected CanvasPainter() {}
  /// <summary>
  /// Texture width in pixels, but tiles are laid out at a stride of TileSize-1, so neighbours share
  /// one pixel row or column (64 gives a stride of 63).
  /// </summary>
  public int TileSize = 64;

  /// <summary>
  /// Keyed by tile index; entries leave only through IntersectTileSet or Dispose.
  /// </summary>
  public Dictionary<Vector2i, TextureTile> Tiles = new Dictionary<Vector2i, TextureTile>();
  /// <summary>
  /// Holds each tile at most once between End calls, guarded by TextureTile.is_dirty.
  /// </summary>
  public LinkedList<TextureTile> DirtyTiles = new LinkedList<TextureTile>();
  /// <summary>
  /// Copied into the static TextureTile.BackgroundColor on every PaintAction and TileAction, so it
  /// applies to all tiles created afterwards.
  /// </summary>
  public Color32 BackgroundColor = (Color32) Color.gray;
  public Transform Parent { get; set; }
  public Material CanvasMaterial { get; set; }
  public bool EraserMode { get; set; }

  // this is needed for "non-transparent" semitransparent mode
  // to prevent darkening of non-opaque strokes, we need to
  // draw them on canvas that is already filled with white pixels,
  // otherwise the blending of white color and stroke color
  // would result in a premultiplied dark color.
  public static Material DefaultCanvasMaterial()
  {
    // Builds a new material on each call; Paint, PaintAction and TileAction call it only while
    // CanvasMaterial is null.
    return new Material(
      Shader.Find("Painter/CanvasTransparentShader")).MarkGC();
  }

  // the meat of it
  // "start accepting points"
  public void Begin()
  {
    OnBegin();
  }

  // x,y - canvas space position
  public void Paint(float x, float y)
  {
    // Tiles copy this material when created, so it must exist before PaintAction runs.
    if (CanvasMaterial == null) { CanvasMaterial = CanvasPainter.DefaultCanvasMaterial(); }
    // The hook runs before the brush null check, so subclasses update their own state even without
    // a brush.
    OnPaint(x,y);
    if (Brush == null) { return; }
    float w2 = Brush.Width * 0.5f;
    float h2 = Brush.Height * 0.5f;
    IntRect r = new IntRect();
    // The rectangle is centred on (x-0.5, y-0.5): x=10 and Width 4 give w2=2, xMin=floor(7.5)=7
    // and xMax=floor(11.5)=11.
    r.xMin = Mathf.FloorToInt(x - 0.5f - w2);
    r.yMin = Mathf.FloorToInt(y - 0.5f - h2);
    r.xMax = Mathf.FloorToInt(x - 0.5f + w2);
    r.yMax = Mathf.FloorToInt(y - 0.5f + h2);
    // The lambda captures x and y, so every touched tile receives the same canvas position.
    PaintAction(r, (tile) => OnPaintTile(x,y,tile));
  }

  // "stop accepting points and apply the results"
  public void End()
  {
    OnEnd();
    // Each tile touched since the previous End is updated once; clearing is_dirty lets the next
    // stroke queue it again.
    foreach(TextureTile tile in DirtyTiles)
    {
      UpdateTile(tile);
      tile.is_dirty = false;
    }
    DirtyTiles.Clear();
  }

  protected virtual void OnBegin() {}
  protected virtual void OnPaint(float x, float y) {}
  protected virtual void OnPaintTile(float x, float y, TextureTile tile) {}
  protected virtual void UpdateTile(TextureTile tile) {}
  protected virtual void OnEnd() {}

  public void InitFromPixmap(Pixmap<Color32> pm, int x, int y, Dictionary<Vector2i, bool> allowed_tiles = null)
  {
    // The rectangle's max corner is x+w, y+h; tiles without a pixmap ignore the blit, and touched
    // tiles are uploaded only at the next End.
    IntRect r = new IntRect();
    r.xMin = x;
    r.yMin = y;
    r.xMax = x + pm.w;
    r.yMax = y + pm.h;
    PaintAction(r, (tile) => tile.Blit(pm, x, y), allowed_tiles);
  }

  public void PaintAction(IntRect r, Action<TextureTile> paint_tile,
    Dictionary<Vector2i, bool> allowed_tiles = null)
  {
    if (CanvasMaterial == null) { CanvasMaterial = CanvasPainter.DefaultCanvasMaterial(); }
    // An explicit set replaces AllowedTiles; only when both are null are new tiles unrestricted.
    if (allowed_tiles == null) { allowed_tiles = AllowedTiles; }
    TextureTile.BackgroundColor = BackgroundColor;

    // get indices and paint
    float TS = TileSize-1; // tile overlap
    int sx = Mathf.FloorToInt(r.xMin / TS);
    int sy = Mathf.FloorToInt(r.yMin / TS);
    int ex = Mathf.FloorToInt(r.xMax / TS);
    int ey = Mathf.FloorToInt(r.yMax / TS);
    for (int ty = sy; ty <= ey; ty++) {
      for (int tx = sx; tx <= ex; tx++) {
        Vector2i tix = new Vector2i(tx,ty);
        TextureTile tile = null;
        // In eraser mode a missing tile is skipped instead of created; the allowed set is
        // consulted only for new tiles, so existing tiles are painted regardless.
        if (!Tiles.TryGetValue(tix,out tile) && !EraserMode) {
          if (allowed_tiles != null && !allowed_tiles.Get(tix, false)) { continue; }
          tile = new TextureTile(tx, ty, TileSize, Parent, CanvasMaterial);
          tile.InitTextures(use_render, use_back, use_pixmap);
          Tiles.Add(tix, tile);
        }
        if (tile != null) {
          paint_tile(tile);
          // is_dirty keeps a tile painted by several calls from being queued twice.
          if (!tile.is_dirty) {
            DirtyTiles.AddLast(tile);
            tile.is_dirty = true;
          }
        }
      }
    }
  }

  /// <summary>
  /// Does for one given tile index exactly what a single PaintAction loop iteration does, including
  /// creation, allowed-set check and dirty queuing.
  /// </summary>
  public void TileAction(int tx, int ty, Action<TextureTile> paint_tile,
    Dictionary<Vector2i, bool> allowed_tiles = null)
  {
    if (CanvasMaterial == null) { CanvasMaterial = CanvasPainter.DefaultCanvasMaterial(); }
    if (allowed_tiles == null) { allowed_tiles = AllowedTiles; }
    TextureTile.BackgroundColor = BackgroundColor;

    Vector2i tix = new Vector2i(tx,ty);
    TextureTile tile = null;
    if (!Tiles.TryGetValue(tix,out tile) && !EraserMode) {
      if (allowed_tiles != null && !allowed_tiles.Get(tix, false)) { return; }
      tile = new TextureTile(tx, ty, TileSize, Parent, CanvasMaterial);
      tile.InitTextures(use_render, use_back, use_pixmap);
      Tiles.Add(tix, tile);
    }
    if (tile != null) {
      paint_tile(tile);
      if (!tile.is_dirty) {
        DirtyTiles.AddLast(tile);
        tile.is_dirty = true;
      }
    }
  }

  /// <summary>
  /// One canvas square: a pooled quad transform with mesh and material, a front texture and
  /// optional back texture (either RenderTexture or Texture2D), an optional CPU pixmap and, when no
  /// pixmap is used, a TexturePainter.
  /// </summary>
  public class TextureTile
  {
    /// <summary>
    /// Shared by all tiles; set by the painter before tiles are created and read by InitTextures to
    /// fill new pixmaps.
    /// </summary>
    public static Color32 BackgroundColor = (Color32) Color.gray;
    /// <summary>
    /// Applied to textures only in InitTextures, so a change affects tiles initialised afterwards.
    /// </summary>
    public static FilterMode filter_mode = FilterMode.Point; // point sampling

    // -- fields --
    public RenderTexture texture_front_rt; // drawing from here
    public RenderTexture texture_back_rt;  // back (alpha mode only)

    public Texture2D texture_front_2d; // drawing from here
    public Texture2D texture_back_2d; // back (alpha mode only)

    public Pixmap<Color32> pixmap; // drawing to here (CPU)
    public Transform tfm;
    public Mesh mesh;
    public Material material;
    public TexturePainter tex_painter;

    /// <summary>
    /// Prefers the RenderTexture; InitTextures sets only one of the two kinds.
    /// </summary>
    public Texture texture_front { get { return (Texture) texture_front_rt ?? (Texture) texture_front_2d; } }
    public Texture texture_back { get { return (Texture) texture_back_rt ?? (Texture) texture_back_2d; } }

    /// <summary>
    /// Tile index and texture size in pixels; canvas origin of the tile is (tx, ty) times size-1.
    /// </summary>
    public int tx, ty, size;
    /// <summary>
    /// True while the tile sits in its painter's DirtyTiles.
    /// </summary>
    public bool is_dirty;

    // -- construction --
    public TextureTile(int tx, int ty, int size, Transform parent, Material mat) {
      Init(tx, ty, size, parent, mat);
    }

    // -- Value Gate, Pooling for avoiding GC --
    static Boxed<int> GateArg_Size = new Boxed<int>();
    /// RenderTexture
    public static Pool<RenderTexture> Pool_RenderTexture
      = new Pool<RenderTexture>(
        new Gate_RenderTexture(),
        "CanvasPainter.TextureTile[RenderTexture]",
        min_size: 0,
        max_size: float.PositiveInfinity,
        auto_reset: true,
        use_monitor: false);

    public class Gate_RenderTexture : Pool<RenderTexture>.Gate
    {
      /// <summary>
      /// args must be a Boxed&lt;int&gt; holding the edge length, otherwise the cast throws.
      /// </summary>
      public override RenderTexture Create(object args = null)
      {
        int size = ((Boxed<int>) args).Value;
        RenderTexture tex = new RenderTexture(size, size, 0).MarkGC();
        return tex;
      }

      /// <summary>
      /// A pooled texture is kept only if its width matches the requested size; otherwise null is
      /// returned, or with force it is destroyed and a new one of the right size is made.
      /// </summary>
      public override RenderTexture Show(RenderTexture tex, object args = null, bool force = false)
      {
        int size = ((Boxed<int>) args).Value;
        if (tex.width != size) {
          if (!force) { return null; }
          Destroy(tex);
          tex = Create(args);
        }
        return tex;
      }

      public override void Destroy(RenderTexture tex)
      {
        if (tex == null) { return; }
        tex.Dispose();
      }
    }

    /// Texture2D
    public static Pool<Texture2D> Pool_Texture2D
      = new Pool<Texture2D>(
        new Gate_Texture2D(),
        "CanvasPainter.TextureTile[Texture2D]",
        min_size: 0,
        max_size: float.PositiveInfinity,
        auto_reset: true,
        use_monitor: false);

    public class Gate_Texture2D : Pool<Texture2D>.Gate
    {
      public override Texture2D Create(object args = null)
      {
        int size = ((Boxed<int>) args).Value;
        // Texture2D tiles use ARGB32 without mipmaps, matching the Color32 pixmaps uploaded into
        // them.
        Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false).MarkGC();
        return tex;
      }

      public override Texture2D Show(Texture2D tex, object args = null, bool force = false)
      {
        int size = ((Boxed<int>) args).Value;
        if (tex.width != size) {
          if (!force) { return null; }
          Destroy(tex);
          tex = Create(args);
        }
        return tex;
      }

      public override void Destroy(Texture2D tex)
      {
        if (tex == null) { return; }
        tex.Dispose();
      }
    }

    /// Pixmap
    public static Pool<Pixmap<Color32>> Pool_Pixmap
      = new Pool<Pixmap<Color32>>(
        new Gate_Pixmap(),
        "CanvasPainter.TextureTile[Pixmap]",
        min_size: 0,
        max_size: float.PositiveInfinity,
        auto_reset: true,
        use_monitor: false);

    public class Gate_Pixmap : Pool<Pixmap<Color32>>.Gate
    {
      public override Pixmap<Color32> Create(object args = null)
      {
        int size = ((Boxed<int>) args).Value;
        Pixmap<Color32> pixmap = new Pixmap<Color32>(size, size);
        return pixmap;
      }

      public override Pixmap<Color32> Show(Pixmap<Color32> pixmap, object args = null, bool force = false)
      {
        int size = ((Boxed<int>) args).Value;
        // A mismatched pixmap yields null, or with force a freshly created pixmap of the requested
        // size.
        if (pixmap.w != size) {
          if (!force) { return null; }
          pixmap = Create(args);
        }
        return pixmap;
      }
    }

    /// Transform
    public static Pool<Transform> Pool_Transform
      = new Pool<Transform>(
        new Gate_Transform(),
        "CanvasPainter.TextureTile[Transform]",
        min_size: 0,
        max_size: float.PositiveInfinity,
        auto_reset: true,
        use_monitor: false);

    public class Gate_Transform : Pool<Transform>.Gate
    {
      /// <summary>
      /// Builds a bare quad: an empty mesh and an Unlit/Transparent material, both filled in later
      /// by TextureTile.Init.
      /// </summary>
      public override Transform Create(object args = null)
      {
        GameObject quad = new GameObject();

        // transform
        Transform tfm = quad.transform;

        // mesh filter
        MeshFilter mf = quad.AddComponent<MeshFilter>();
        mf.sharedMesh = new Mesh().MarkGC();

        // mesh renderer
        MeshRenderer mr = quad.AddComponent<MeshRenderer>();
        mr.sharedMaterial = new Material(Shader.Find("Unlit/Transparent")).MarkGC();

        return tfm;
      }

      /// <summary>
      /// Undoes Hide by reactivating the object and making it visible in the hierarchy again.
      /// </summary>
      public override Transform Show(Transform tfm, object args = null, bool force = false)
      {
        GameObject quad = tfm.gameObject;
        quad.SetActive(true);
        quad.hideFlags = HideFlags.None;
        return tfm;
      }

      public override void Destroy(Transform tfm)
      {
        if (tfm == null) { return; }
        GameObject quad = tfm.gameObject;
        MeshFilter mf = quad.GetComponent<MeshFilter>();
        mf.sharedMesh.Dispose();
        MeshRenderer mr = quad.GetComponent<MeshRenderer>();
        mr.sharedMaterial.Dispose();
        quad.Dispose();
      }

      public override void Hide(Transform tfm)
      {
        if (tfm == null) { return; }
        // Detaching from the parent keeps a parked object from following or being destroyed with
        // the canvas hierarchy; any LineRenderer on it is passed to TryDestroy.
        tfm.parent = null;
        GameObject quad = tfm.gameObject;
        quad.SetActive(false);
        quad.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        quad.GetComponent<LineRenderer>().TryDestroy();
      }
    }

    /// TexturePainter
    public static Pool<TexturePainter> Pool_TexturePainter
      = new Pool<TexturePainter>(
        new Gate_TexturePainter(),
        "CanvasPainter.TextureTile[TexturePainter]",
        min_size: 0,
        max_size: float.PositiveInfinity,
        auto_reset: true,
        use_monitor: false);

    public class Gate_TexturePainter : Pool<TexturePainter>.Gate
    {
      public override TexturePainter Create(object args = null)
      {
        TexturePainter tex_painter = TexturePainter.Create(null);
        return tex_painter;
      }

      public override TexturePainter Show(TexturePainter tex_painter, object args = null, bool force = false)
      {
        // Only clears the hide flags; unlike the transform gate it does not call SetActive.
        GameObject quad = tex_painter.gameObject;
        quad.hideFlags = HideFlags.None;
        return tex_painter;
      }

      public override void Destroy(TexturePainter tex_painter)
      {
        if (tex_painter == null) { return; }
        tex_painter.Dispose();
      }

      public override void Hide(TexturePainter tex_painter)
      {
        if (tex_painter == null) { return; }
        tex_painter.transform.parent = null;
        GameObject quad = tex_painter.gameObject;
        quad.SetActive(false);
        quad.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
      }
    }

    // -- Init --
    public void Init(int tx, int ty, int size, Transform parent, Material mat) {
      // Objects may be reused from pools, so every field tied to the tile position is reassigned
      // here.
      is_dirty = false;
      this.tx = tx;
      this.ty = ty;
      this.size = size;

      // init stuff
      tfm = Pool_Transform.Take();
      GameObject quad = tfm.gameObject;
      MeshFilter mf = quad.GetComponent<MeshFilter>();
      MeshRenderer mr = quad.GetComponent<MeshRenderer>();
      mr.enabled = true;
      mesh = mf.sharedMesh;
      material = mr.sharedMaterial;
      quad.name = tx + "," + ty;

      // init mesh
      mesh.Clear();
      // The quad spans size-1 units at the tile's stride; the UV rect is inset by half a texel, so
      // with size 64 hs=0.0078 and UVs run from the first to the last texel centre over 63 units.
      float TS = size-1;
      Rect rect = new Rect(
        tx*TS, ty*TS,
        TS,TS);
      const float HALF = 0.5f;
      float hs = HALF / size;
      Rect uv_rect = new Rect(0 + hs,0 + hs, 1 - 2*hs,1 - 2*hs);
      mesh.SetSpriteMesh(null, rect, 0, uv_rect, 0, rect);

      // init transform
      tfm.ResetToParent(parent);

      // init material
      mat.CopyMaterial(material);
    }

    // -- Texture Tile Pool --
    public void InitTextures(bool use_render, bool use_back, bool use_pixmap)
    {
      // Must be set before the sized Takes, which all read this shared argument.
      GateArg_Size.Value = size;

      // Exactly one of the two texture kinds is taken; texture_front then resolves to it.
      if (use_render) { // use RenderTexture (non-portable for CPU stuff)
        texture_front_rt = Pool_RenderTexture.Take(GateArg_Size);
        if (use_back) {
          texture_back_rt = Pool_RenderTexture.Take(GateArg_Size);
        }
      }
      else { // use Texture2D (portable for texture stamps)
        texture_front_2d = Pool_Texture2D.Take(GateArg_Size);
        if (use_back) {
          texture_back_2d = Pool_Texture2D.Take(GateArg_Size);
        }
      }

      // texture properties
      texture_front.filterMode = filter_mode;
      texture_front.wrapMode = TextureWrapMode.Clamp;
      // A back texture exists only when use_back was requested.
      if (texture_back != null) {
        texture_back.filterMode = filter_mode;
        texture_back.wrapMode = TextureWrapMode.Clamp;
      }

      if (use_pixmap) {
        pixmap = Pool_Pixmap.Take(GateArg_Size);
        // New pixmaps hold the background colour at alpha 0, so unpainted pixels are fully
        // transparent.
        pixmap.Fill((Color32) ColorExt.SetA((Color) BackgroundColor, 0));
      }

      // The quad displays the front texture.
      material.mainTexture = texture_front;

      // A TexturePainter is taken only for tiles without a CPU pixmap.
      if (!use_pixmap) {
        tex_painter = Pool_TexturePainter.Take();
        tex_painter.Init(this);
      }
    }

    // -- Blit tile --
    public void Blit(Pixmap<Color32> pm, int x, int y) {
      // Tiles created without a pixmap ignore blits.
      if (pixmap == null) { return; }
      int TS = size-1;
      // Converts canvas coordinates to tile-local ones: size 64, tx=2 and x=130 give 130-126=4.
      pixmap.Blit(pm, x - tx * TS, y - ty * TS);
    }

    // read render target into texture
    public void GrabFront()
    {
      // ReadPixels copies from the currently active render target, so the caller must have it
      // bound; requires texture_front_2d, which exists only when RenderTextures are not used.
      int w = texture_front_2d.width;
      int h = texture_front_2d.height;
      texture_front_2d.ReadPixels(new Rect(0,0,w,h), 0, 0, false);
      texture_front_2d.Apply(false);
    }

    public void Dispose()
    {
      // Release is called for every resource field, whether or not this tile's mode took that
      // resource.
      tex_painter = Pool_TexturePainter.Release(tex_painter);
      tfm = Pool_Transform.Release(tfm);
      mesh = null;
      material = null;

      texture_front_rt = Pool_RenderTexture.Release(texture_front_rt);
      texture_back_rt = Pool_RenderTexture.Release(texture_back_rt);
      texture_front_2d = Pool_Texture2D.Release(texture_front_2d);
      texture_back_2d = Pool_Texture2D.Release(texture_back_2d);
      pixmap = Pool_Pixmap.Release(pixmap);
    }
  }

  /// <summary>
  /// Keeps only tiles whose index is a key of allowed_tiles, ignoring its bool values unlike
  /// PaintAction; the keys are copied first because removing while enumerating a Dictionary throws.
  /// </summary>
  public void IntersectTileSet(Dictionary<Vector2i, bool> allowed_tiles)
  {
    List<Vector2i> delcache = new List<Vector2i>(Tiles.Keys);
    foreach (Vector2i tix in delcache) {
      if (allowed_tiles.ContainsKey(tix)) { continue; }
      TextureTile tile = Tiles[tix];
      tile.Dispose();
      Tiles.Remove(tix);
    }
  }

  public void Dispose()
  {
    // Runs before the null check, so a repeated Dispose still calls the subclass hook and then
    // returns.
    OnDispose();
    if (Tiles == null) { return; }

    CanvasMaterial = CanvasMaterial.Dispose();
    foreach(TextureTile tile in Tiles.Values) { tile.Dispose(); }
    Tiles.Clear(); Tiles = null;
    AllowedTiles = null;
    DirtyTiles = null;
    Brush = null;
    Parent = null;
  }

  protected virtual void OnDispose() {}
}
