/*
 * Draws a trail as one mesh of square sprites in the xy-plane. AddSegment appends segments and
 * fills long gaps with evenly spaced interpolated ones. Rebuild turns every segment into a quad,
 * optionally wobbling each by a sine offset. Start must run before either method, because it
 * creates the segment list and obtains the mesh. Rebuild rewrites vertex positions on every call,
 * but re-uploads uv and triangles only when the segment count differs from the previous Rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class MarkerTrail : MonoBehaviour {

    public class TrailSegment {
        public Vector3 pos;
        public float size;
        public Vector2 phase;

        public TrailSegment(Vector3 pos, float size) {
            this.pos = pos;
            this.size = size;
            // Random start angles in [0, 2π) for each axis, so neighbouring sprites wobble out of
            // step.
            this.phase = new Vector2(UnityEngine.Random.value, UnityEngine.Random.value) * (float)Math.PI * 2.0f;
        }

        public void AddSprite(List<Vector3> vertices,
                              List<Vector2> uv, List<int> triangles,
                              float phase, float amplitude) {
            // The offset scales with both amplitude and the segment's own size; with amplitude 0,
            // Rebuild's default, the quad sits exactly around pos.
            Vector3 displacement = new Vector3(Mathf.Sin(this.phase.x + phase), 
                                               Mathf.Sin(this.phase.y + phase), 
                                               0) * amplitude * size;
            // Triangle indices are relative to the vertices already in the shared list, so quads
            // from every segment can be appended to the same lists.
            int offset = vertices.Count;
            vertices.Add(pos + new Vector3(-size, -size, 0) + displacement); 
            uv.Add(new Vector2(0, 0));
            vertices.Add(pos + new Vector3(+size, -size, 0) + displacement);
            uv.Add(new Vector2(1, 0));
            vertices.Add(pos + new Vector3(-size, +size, 0) + displacement);
            uv.Add(new Vector2(0, 1));
            vertices.Add(pos + new Vector3(+size, +size, 0) + displacement);
            uv.Add(new Vector2(1, 1));
            triangles.Add(offset + 1);
            triangles.Add(offset + 0);
            triangles.Add(offset + 2);
            triangles.Add(offset + 2);
            triangles.Add(offset + 3);
            triangles.Add(offset + 1);
        }
    }

    public List<TrailSegment> segments;
    public float min_shift = 0.1f;

    private Mesh mesh;
    private int last_count;


    // Use this for initialization
    void Start() {
        segments = new List<TrailSegment>();

        MeshFilter mf = GetComponent<MeshFilter>();
        if(mf == null) {
            mf = gameObject.AddComponent<MeshFilter>();
        }
        mesh = mf.mesh;
        if(mesh == null) {
            mesh = new Mesh();
            mf.mesh = mesh;
        }
        mesh.MarkDynamic();
    }

    public void AddSegment(Vector3 pos, float size, bool interpolate = true) {
        pos.z = 0;

        if(segments.Count > 0 && interpolate) {
            TrailSegment ss = segments[segments.Count - 1];
            float dist = (pos - ss.pos).magnitude;
            // N is how many spacing steps of size * min_shift fit in the gap; e.g. dist 1, size 2
            // and min_shift 0.1 give N = 5 and five new segments. When N < 1 the point is not
            // added at all.
            float N = dist / (size * min_shift);
            if(N >= 1) {
                int n_steps = Mathf.RoundToInt(N);
                for(int i = 0; i < n_steps; ++i) {
                    // a starts at 1/n_steps so the existing last segment is not duplicated, and
                    // ends at 1 so the last added segment lands on pos.
                    float a = (float)(i + 1) / (float)n_steps;
                    segments.Add(new TrailSegment(Vector3.Lerp(ss.pos, pos, a), 
                                                  Mathf.Lerp(ss.size, size, a)));
                }
            }
        } else {
            segments.Add(new TrailSegment(pos, size));
        }
    }

    public void Rebuild(float phase = 0, float amplitude = 0) {
        // Clearing first keeps old triangles from referring to vertices beyond a shorter, newly
        // assigned vertex array.
        if(segments.Count != last_count) {
            mesh.Clear();
        }

        if(segments.Count == 0) return;

        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> triangles = new List<int>();
        
        foreach(TrailSegment ss in segments) {
            ss.AddSprite(vertices, uv, triangles, phase, amplitude);
        }

        // Positions are assigned on every call because the wobble phase moves them even when the
        // count is unchanged.
        mesh.vertices = vertices.ToArray();

        if(segments.Count != last_count) {
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
        }

        last_count = segments.Count;
    }
}
