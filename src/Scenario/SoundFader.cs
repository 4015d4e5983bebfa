/*
 * Fades an AudioSource linearly between silence and the volume it had when the fade began. SetFade
 * attaches or reuses the object's fader, restarts its clock and applies the first step at once.
 * Update then moves the volume each frame until the fade ends.
 */
using UnityEngine;

// Fades the AudioSource of its object in (duration > 0) or out and stops it (duration < 0).
public class SoundFader : MonoBehaviour
{
    AudioSource source;
    float volume;
    float duration;
    float time_start;
    bool fading;

    public static void SetFade(Transform tfm, float duration)
    {
        if (tfm == null)
        {
            return;
        }
        AudioSource source = tfm.GetComponent<AudioSource>();
        if (source == null)
        {
            return;
        }
        SoundFader fader = tfm.GetComponent<SoundFader>();
        if (fader == null)
        {
            fader = tfm.gameObject.AddComponent<SoundFader>();
        }
        // A fade already running keeps its saved volume, so a new fade started midway does not
        // treat the half-faded level as full.
        if (!fader.fading)
        {
            fader.volume = source.volume;
        }
        fader.source = source;
        fader.duration = duration;
        fader.time_start = Time.time;
        fader.fading = true;
        if (duration >= 0 && !source.isPlaying)
        {
            source.Play();
        }
        fader.Update();
    }
    public static void FadeAll(float duration)
    {
        foreach (AudioSource source in FindObjectsOfType<AudioSource>())
        {
            if (source.isPlaying)
            {
                SetFade(source.transform, duration);
            }
        }
    }
    void Update()
    {
        if (!fading || source == null)
        {
            return;
        }
        // Zero duration ends at once at full volume. For example, duration -2 after 1 s gives t
        // 0.5, so half the starting volume.
        float t = (duration == 0) ? 1 : Mathf.Clamp01((Time.time - time_start) / Mathf.Abs(duration));
        source.volume = volume * (duration < 0 ? 1 - t : t);
        if (t >= 1)
        {
            if (duration < 0)
            {
                source.Stop();
                source.volume = volume;
            }
            fading = false;
        }
    }
}
