/*
 * Keeps a pool of coloured square spots in one mesh, with one four-vertex slot per spot, and grows
 * the arrays by capacity_increment slots when they are full. A Spot's index encodes its slot:
 * index k > 0 draws the quad in slot k - 1, while -k collapses that same slot onto pos. RemoveSpot
 * collapses a spot at once and parks its node in removed_spots for AddSpot to reuse. UpdateMesh
 * packs all live spots into slots 0..n-1 and uploads vertices, colours and bounds. Awake must run
 * first, because it creates the mesh and the initial arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MulticolorMarker : MonoBehaviour {

    public class Spot {
        public Vector3 pos;
        public float scale;
        public Color32 color;
        public int index;

        public void Update(Vector3[] vertices, Color32[] colors32) {
            if(index > 0) {
                // Slot k - 1 occupies vertices (k-1)*4 to (k-1)*4+3; e.g. index 3 writes vertices
                // 8 to 11.
                int io = (index - 1) * 4;
                int ia = io + 1;
                int ib = ia + 1;
                int ic = ib + 1;

                Vector3 rx = Vector3.right * scale;
                Vector3 ry = Vector3.up * scale;

                // The corner order bottom-left, top-left, top-right, bottom-right matches the uv
                // and triangle layout built in Resize.
                vertices[io] = pos - rx - ry;
                vertices[ia] = pos - rx + ry;
                vertices[ib] = pos + rx + ry;
                vertices[ic] = pos + rx - ry;
                colors32[io] = colors32[ia] = colors32[ib] = colors32[ic] = color;
            } else {
                // Index -k maps to the same slot as k; with all four corners at pos the quad has
                // zero area.
                int io = (-index - 1) * 4;
                int ia = io + 1;
                int ib = ia + 1;
                int ic = ib + 1;
                vertices[io] = vertices[ia] = vertices[ib] = vertices[ic] = pos;
            }
        }
    }

    private Mesh mesh;
    private int capacity;
    private LinkedList<Spot> spots = new LinkedList<Spot>();
    private LinkedList<Spot> removed_spots = new LinkedList<Spot>();
    private int capacity_increment = 500;
    private Vector3[] vertices;
    private Color32[] colors32;
    private Vector2[] uv;
    private int[] triangles;

    public IEnumerable<Spot> Spots {
        get {
            foreach(Spot ss in spots) {
                if(ss.index >= 0) yield return ss;
            }
        }
    }
    /// <summary>
    /// Counts every node in spots, whereas Spots skips any node with a negative index.
    /// </summary>
    public int SpotsCount { get { return spots.Count; } }

    void Awake() {
        if(GetComponent<Renderer>() == null) {
            gameObject.AddComponent<MeshRenderer>();
        }
        MeshFilter mf = GetComponent<MeshFilter>();
        if(mf == null) {
            mf = gameObject.AddComponent<MeshFilter>();
        }
        mesh = new Mesh();
        mf.sharedMesh = mesh;
        Resize(capacity_increment);
    }
    
    private void Resize(int new_capacity) {
        if(capacity == new_capacity) return;

        // Each slot needs 4 vertices and 2 triangles, i.e. 6 indices; 500 slots give 2000 vertices
        // and 3000 indices.
        int new_vertices_count = new_capacity * 4;
        int new_triangles_count = new_capacity * 2;
        Array.Resize(ref vertices, new_vertices_count);
        Array.Resize(ref colors32, new_vertices_count);
        Array.Resize(ref uv, new_vertices_count);
        Array.Resize(ref triangles, new_triangles_count * 3);
        mesh.Clear();

        Vector2 a = new Vector2(0, 0);
        Vector2 b = new Vector2(0, 1);
        Vector2 c = new Vector2(1, 1);
        Vector2 d = new Vector2(1, 0);
        // Only the new slots get uv and triangle data. Their vertices stay at the origin until
        // used, so unused slots are degenerate.
        for(int i = capacity; i < new_capacity; ++i) {
            int io = i * 4;
            int ia = io + 1;
            int ib = ia + 1;
            int ic = ib + 1;
            uv[io] = a;
            uv[ia] = b;
            uv[ib] = c;
            uv[ic] = d;
            int k = i * 6;
            int kk = k + 3;
            triangles[k + 0] = io;
            triangles[k + 1] = ia;
            triangles[k + 2] = ib;
            triangles[kk + 0] = io;
            triangles[kk + 1] = ib;
            triangles[kk + 2] = ic;
        }
        // Vertices go in through UpdateMesh before uv and triangles, because the cleared mesh must
        // already hold the vertices that the triangle indices refer to.
        UpdateMesh();
        mesh.uv = uv;
        mesh.triangles = triangles;
        capacity = new_capacity;
    }

    public void UpdateMesh() {
        // Draws each live spot at its current slot, then negates all indices and collapses those
        // slots, so that slots vacated by renumbering show nothing.
        foreach(Spot s in spots) s.Update(vertices, colors32);
        // After packing, the parked nodes' old slots no longer mean anything, so the nodes are
        // dropped rather than reused.
        removed_spots.Clear();
        foreach(Spot s in spots) s.index = -s.index;
        foreach(Spot s in spots) s.Update(vertices, colors32);
        {
            // Renumbers live spots 1..n in list order; e.g. after removing the second of three
            // spots, the former third moves from index 3 to 2.
            int t = 1;
            foreach(Spot s in spots) {
                s.index = t;
                s.Update(vertices, colors32);
                t += 1;
            }
        }
        mesh.vertices = vertices;
        mesh.colors32 = colors32;
        {
            bool first_bound = false;
            Bounds b = new Bounds();
            // Bounds cover only the quads of live spots; with no spots the mesh gets a zero-size
            // Bounds at the origin.
            for(LinkedListNode<Spot> current = spots.Last; current != null; current = current.Previous) {
                int i = current.Value.index;
                if(i < 0) break;
                int io = (i - 1) * 4;
                int ia = io + 1;
                int ib = ia + 1;
                int ic = ib + 1;
                if(first_bound) {
                    b.Encapsulate(vertices[io]);
                    b.Encapsulate(vertices[ia]);
                    b.Encapsulate(vertices[ib]);
                    b.Encapsulate(vertices[ic]);
                } else {
                    b = new Bounds(vertices[io], Vector3.zero);
                    b.Encapsulate(vertices[ia]);
                    b.Encapsulate(vertices[ib]);
                    b.Encapsulate(vertices[ic]);
                    first_bound = true;
                }
            }
            mesh.bounds = b;
        }
    }

    public LinkedListNode<Spot> AddSpot(Vector3 pos, float scale, bool update_mesh = true) {
        return AddSpot(pos, scale, Color.white, update_mesh);
    }
    
    public LinkedListNode<Spot> AddSpot(Vector3 pos, float scale, Color32 color, bool update_mesh = true) {
        LinkedListNode<Spot> s = removed_spots.First;
        // A parked node gets back its positive index and old slot, and moves to the end of spots.
        if(s != null && s.Value.index < 0) {
            s.Value.index = -s.Value.index;
            removed_spots.Remove(s);
            spots.AddLast(s);
        } else {
            s = spots.AddLast(new Spot());
            // The new node gets index spots.Count + 1; e.g. a fourth spot gets index 5, slot 4,
            // until UpdateMesh renumbers it.
            s.Value.index = spots.Count + 1; /* preindex by the number of spots to limit teh recalc */
        }
        s.Value.pos = pos;
        s.Value.scale = scale;
        s.Value.color = color;

        // Growing before UpdateMesh keeps slot indices inside the arrays; Resize itself also calls
        // UpdateMesh.
        if(spots.Count >= capacity) {
            Resize(capacity + capacity_increment);
        }

        if(update_mesh) UpdateMesh();
        return s;
    }

    public void RemoveSpot(LinkedListNode<Spot> node, bool update_mesh = true) {
        // The negated index makes Update collapse the quad in the arrays right away, even when
        // update_mesh is false and the upload is deferred.
        node.Value.index = -node.Value.index;
        spots.Remove(node);
        removed_spots.AddFirst(node);
        node.Value.Update(vertices, colors32);
        if(update_mesh) UpdateMesh();
    }
}
