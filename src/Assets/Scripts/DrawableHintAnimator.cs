/*
 * Moves this object along a hint path over a drawable and shows its renderer only while the hint
 * runs. SetDrawable builds a world-space point list from the drawable's paint paths, in index
 * order when one is given, or else from its contour points mapped through the reference map.
 * Update then moves along that list for one pass of Duration seconds. The hint ends and the
 * renderer hides when the pass ends, drawing is disabled, or a press comes after the start. An
 * empty path hides it at once.
 */
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

/// <summary>
/// Подсказка: проводит этот объект (руку, маркер) по пути закраски нового контура
/// </summary>
public class DrawableHintAnimator : MonoBehaviourSingleton<DrawableHintAnimator>
{
    /// <summary>
    /// Time of one pass along the path
    /// </summary>
    public float Duration = 2f;

    ContourDrawable drawable;
    List<Vector3> path = new List<Vector3>();
    float start_time;

    /// <summary>
    /// Starts the hint over the drawable: along its paint paths (in PaintPath_Order if given), else its contour points
    /// </summary>
    public void SetDrawable(ContourDrawable drawable) {
        this.drawable = drawable;
        start_time = Time.time;
        path.Clear();

        ContourMetadata meta = drawable.HasTemplate ? drawable.deriv_info.Metadata : null;
        if (meta != null) {
            Rect r = drawable.DrawingZoneFullRect;
            Matrix4x4 m = drawable.transform.localToWorldMatrix;

            if (meta.PaintPaths != null && meta.PaintPaths.Count > 0) {
                bool ordered = false;
                if (drawable.PaintPath_HasOrder) {
                    foreach (int x in drawable.PaintPath_Indices()) {
                        // Indices are 1-based and signed: x = -2 plays PaintPaths[1] backwards.
                        AddPaintPath(meta.PaintPaths[Mathf.Abs(x) - 1], x < 0, r, m);
                        ordered = true;
                    }
                }
                // An order that yields no indices falls back to every path in stored order.
                if (!ordered) {
                    foreach (PaintPath pp in meta.PaintPaths) {
                        AddPaintPath(pp, false, r, m);
                    }
                }
            }
            else if (meta.Points != null && meta.RefMap != null) {
                var refmap_size = new Vector2(meta.RefMap.w, meta.RefMap.h);
                foreach (ContourPoint point in meta.Points) {
                    // Pixel centres normalized by the reference map size: point x = 3 on a 4-wide
                    // map gives 0.875, then scaled into the zone rectangle.
                    var p = new Vector2(point.x + 0.5f, point.y + 0.5f).Div(refmap_size);
                    path.Add(m.MultiplyPoint3x4(Vector2.Scale(p, r.size()) + r.min()));
                }
            }
        }

        if (path.Count == 0) {
            this.drawable = null;
        }
        SetVisible(this.drawable != null);
        // Places the object at the first point in this same frame.
        Update();
    }

    void AddPaintPath(PaintPath pp, bool reverse, Rect r, Matrix4x4 m) {
        int pc = pp.Points.Count;
        for (int i = 0; i < pc; i++) {
            Vector2 p = pp.Points[reverse ? pc - 1 - i : i];
            path.Add(m.MultiplyPoint3x4(Vector2.Scale(p, r.size()) + r.min()));
        }
    }

    void SetVisible(bool visible) {
        Renderer rndr = GetComponent<Renderer>();
        if (rndr != null && rndr.enabled != visible) {
            rndr.enabled = visible;
        }
    }

    void Update() {
        if (drawable == null) {
            return;
        }

        // Ends after one pass, when the drawing ends or the user starts to paint
        float t = Duration > 0 ? (Time.time - start_time) / Duration : 1f;
        // Duration <= 0 gives t = 1, so the hint ends at once.
        if (t >= 1f || !drawable.DrawingEnabled || drawable.LastMousePressTime > start_time) {
            drawable = null;
            SetVisible(false);
            return;
        }

        // With 5 points and t = 0.5, f = 2, so the object sits on path[2]; j is clamped so the
        // last segment never reads past the end.
        float f = t * (path.Count - 1);
        int i = Mathf.Min((int) f, path.Count - 1);
        int j = Mathf.Min(i + 1, path.Count - 1);
        Vector3 p = Vector3.Lerp(path[i], path[j], f - i);
        // Keeps the object's own depth rather than the path's.
        p.z = transform.position.z;
        transform.position = p;
    }
}
