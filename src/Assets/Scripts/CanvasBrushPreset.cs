/*
 * Holds a brush preset: stamp textures, size multiplier, change interval, random choice and a
 * looping sound. GetBrushCollection lazily makes one DrawableBrushCollection per ContourDrawable
 * and keeps it in a dictionary until ClearBrushCollection clears and drops it. A collection keeps
 * one CanvasPainterBrush per texture, or a single brush when there are none, and Update resizes
 * and recolours all of them together. Each preset adds its own AudioSource to the
 * ContourAnalyzisSettings object on first audible use, and UpdateSound and StopSound then only
 * change its volume, clip and play state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

/// <summary>
/// Набор кистей: текстуры штампов (без текстур - круглая кисть), их размер, шаг и звук
/// </summary>
[Serializable]
public class CanvasBrushPreset
{
    public Texture[] textures = new Texture[0];
    /// <summary>
    /// Brush size multiplier
    /// </summary>
    public float scale = 1f;
    /// <summary>
    /// Stroke length between brush changes, in brush sizes
    /// </summary>
    public float interval = 0.25f;
    /// <summary>
    /// Next brush picked at random
    /// </summary>
    public bool random;
    public AudioClip sound;

    /// <summary>
    /// The brushes of one drawable: one per texture, sized and coloured
    /// </summary>
    public class DrawableBrushCollection
    {
        public CanvasPainterBrush[] brushes;
        public int current_id;

        Texture[] textures;

        public DrawableBrushCollection(Texture[] textures) {
            this.textures = textures != null ? textures : new Texture[0];
            // Max(1, …) guarantees at least one brush; with no textures that single brush gets a
            // null texture in Update.
            brushes = new CanvasPainterBrush[Mathf.Max(1, this.textures.Length)];
            for (int i = 0; i < brushes.Length; i++) {
                brushes[i] = new CanvasPainterBrush();
            }
        }

        public CanvasPainterBrush current_brush {
            // The modulo wraps the id: with 3 brushes, current_id 7 picks brush 1.
            get { return brushes[current_id % brushes.Length]; }
        }

        public void Update(float size, Color32 color) {
            for (int i = 0; i < brushes.Length; i++) {
                Texture tex = i < textures.Length ? textures[i] : null;
                brushes[i].Set(tex, size, color);
            }
        }

        public void Clear() {
            for (int i = 0; i < brushes.Length; i++) {
                brushes[i].Clear();
            }
        }
    }

    /// <summary>
    /// The dictionary is never serialized and is created on the first request. A drawable gets the
    /// same collection back until it is cleared.
    /// </summary>
    [NonSerialized] Dictionary<ContourDrawable, DrawableBrushCollection> collections;
    [NonSerialized] AudioSource audio_source;

    public DrawableBrushCollection GetBrushCollection(ContourDrawable drawable) {
        if (collections == null) {
            collections = new Dictionary<ContourDrawable, DrawableBrushCollection>();
        }
        DrawableBrushCollection collection;
        if (!collections.TryGetValue(drawable, out collection)) {
            collection = new DrawableBrushCollection(textures);
            collections[drawable] = collection;
        }
        return collection;
    }

    public void ClearBrushCollection(ContourDrawable drawable) {
        // Any playing sound is paused first, even when the drawable has no collection.
        StopSound();
        if (collections == null) {
            return;
        }
        DrawableBrushCollection collection;
        if (collections.TryGetValue(drawable, out collection)) {
            collection.Clear();
            collections.Remove(drawable);
        }
    }

    /// <summary>
    /// The brush sound loops with a volume by the stroke speed; silent when still
    /// </summary>
    public void UpdateSound(bool eraser, float speed) {
        AudioClip clip = sound;
        // Speed is clamped to 0..1; for example 0.5 gives volume 0.5 and 3 gives 1. At 0.01 or
        // below the stroke counts as still.
        float volume = Mathf.Clamp01(speed);
        if (clip == null || volume <= 0.01f) {
            StopSound();
            return;
        }

        if (audio_source == null) {
            var settings = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
            if (settings == null) {
                // Without a settings object nothing plays and audio_source stays null, so the next
                // call tries again.
                return;
            }
            audio_source = settings.gameObject.AddComponent<AudioSource>();
            audio_source.loop = true;
            audio_source.playOnAwake = false;
        }
        // The clip is reassigned only when it changes, so a looping source is not touched on every
        // call.
        if (audio_source.clip != clip) {
            audio_source.clip = clip;
        }
        audio_source.volume = volume;
        if (!audio_source.isPlaying) {
            audio_source.Play();
        }
    }

    void StopSound() {
        if (audio_source != null && audio_source.isPlaying) {
            audio_source.Pause();
        }
    }
}
