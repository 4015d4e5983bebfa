using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

// the GPU twin of CanvasPainter_CPU: tiles are render textures and the
// brush stamps are drawn into them by each tile's TexturePainter camera,
// which calls back OnRender
public class CanvasPainter_GPU : CanvasPainter
{
  private Dictionary<TextureTile, List<Vector2>> stamps = new Dictionary<TextureTile, List<Vector2>>();
  private Material stamp_material;

  public CanvasPainter_GPU() : base() {
    use_render = true;
  }

  protected override void OnPaintTile(float x, float y, TextureTile tile) {
    List<Vector2> list;
    if (!stamps.TryGetValue(tile, out list)) {
      list = new List<Vector2>();
      stamps[tile] = list;
    }
    list.Add(new Vector2(x, y));
    tile.tex_painter.painter_gpu = this;
    tile.tex_painter.cam.targetTexture = tile.texture_front_rt;
    tile.tex_painter.SetEnabled(true);
  }

  // draws the tile's pending stamps into its render texture
  public void OnRender(TextureTile tile)
  {
    List<Vector2> list;
    if (!stamps.TryGetValue(tile, out list)) { return; }
    stamps.Remove(tile);
    if (Brush == null) { return; }
    if (stamp_material == null) {
      stamp_material = new Material(Shader.Find("Unlit/Transparent")).MarkGC();
    }
    stamp_material.mainTexture = Brush.CachedTexture;
    stamp_material.SetPass(0);
    int TS = tile.size-1;
    float w2 = Brush.Width * 0.5f;
    float h2 = Brush.Height * 0.5f;
    GL.PushMatrix();
    GL.LoadPixelMatrix(); // the tile camera's pixel rect: tile.size square
    GL.Begin(GL.QUADS);
    foreach (Vector2 p in list) {
      float x = p.x - tile.tx * TS;
      float y = p.y - tile.ty * TS;
      GL.TexCoord2(0, 0); GL.Vertex3(x - w2, y - h2, 0);
      GL.TexCoord2(0, 1); GL.Vertex3(x - w2, y + h2, 0);
      GL.TexCoord2(1, 1); GL.Vertex3(x + w2, y + h2, 0);
      GL.TexCoord2(1, 0); GL.Vertex3(x + w2, y - h2, 0);
    }
    GL.End();
    GL.PopMatrix();
  }

  protected override void OnDispose()
  {
    stamps.Clear();
    stamp_material = stamp_material.Dispose();
  }
}
