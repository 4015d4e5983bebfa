/*
 * Mutes and hides the app while it is paused and restores it on resume, or reloads sceneToLoad if
 * the pause lasted at least RestartTimeWhenPaused minutes. On pause it saves and mutes the global
 * AudioListener state and disables the enabled listeners, cameras and playing sources. It also
 * adds a temporary camera that draws no objects over a white background; on resume all of this is
 * reversed. The sound fields are static, so after a reload a restarter in the new scene restores
 * sound one frame after it is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

public class PausedGameRestarter : MonoBehaviour {

    public int sceneToLoad;
    
    private List<Camera> cameras;
    private List<AudioListener> listeners;
    private List<AudioSource> sources;
    private Camera tmp_camera;
    private float RestartTimeWhenPaused = 30; /* in minutes */
    private DateTime time_of_pause = DateTime.Now;
    /// <summary>
    /// Static, so these values survive scene loads.
    /// </summary>
    private static bool need_to_restore_sound = false;
    private static float listener_volume = 1.0f;
    private static bool listener_paused = false;

    void OnEnable() {
        if(need_to_restore_sound) {
            StartCoroutine(RestoreSoundCoroutine());
        }
    }

    void OnApplicationPause(bool pauseStatus) {
        if(need_to_restore_sound) {
            StartCoroutine(RestoreSoundCoroutine());
        }

        if(pauseStatus) {
            time_of_pause = DateTime.Now;

            HibernateSound();

            // Only components that were enabled, and for sources also playing, are recorded, so
            // resuming re-enables just those.
            if((listeners = new List<AudioListener>()) != null) {
                foreach(AudioListener ss in SceneObjects.Components<AudioListener>(false)) {
                    if(!ss.enabled) continue;
                    ss.enabled = false;
                    listeners.Add(ss);
                }
            }

            if((cameras = new List<Camera>()) != null) {
                foreach(Camera ss in SceneObjects.Components<Camera>(false)) {
                    if(!ss.enabled) continue;
                    ss.enabled = false;
                    cameras.Add(ss);
                }
            }

            if((sources = new List<AudioSource>()) != null) {
                foreach(AudioSource ss in SceneObjects.Components<AudioSource>(false)) {
                    if(!ss.enabled || !ss.isPlaying) continue;
                    ss.enabled = false;
                    ss.Pause();
                    sources.Add(ss);
                }
            }

            tmp_camera = new GameObject("TmpCamera").AddComponent<Camera>();
            // Culling mask 0 draws no objects; only the background colour is shown.
            tmp_camera.cullingMask = 0;
            tmp_camera.backgroundColor = Color.white;

        } else {
            if(tmp_camera != null) Destroy(tmp_camera.gameObject);
            if(sources != null) {
                for(int i = 0; i < sources.Count; ++i) {
                    sources[i].enabled = true;
                    sources[i].Play();
                }
                sources = null;
            }
            if(cameras != null) {
                for(int i = 0; i < cameras.Count; ++i) {
                    cameras[i].enabled = true;
                }
                cameras = null;
            }
            if(listeners != null) {
                for(int i = 0; i < listeners.Count; ++i) {
                    listeners[i].enabled = true;
                }
                listeners = null;
            }

            // Minutes converted to seconds; e.g. a 31-minute pause is 1860 s ≥ 1800 s and reloads,
            // leaving sound muted until the new scene's OnEnable restores it.
            if((DateTime.Now - time_of_pause).TotalSeconds >= RestartTimeWhenPaused * 60) {
                SceneFader.LoadLevelAndCleanup(sceneToLoad, false, false);
            } else {
                RestoreSound();
            }
        }
    }

    void HibernateSound() {
        // The guard keeps a repeated pause from saving already-muted values as the ones to
        // restore.
        if(need_to_restore_sound) return;
        need_to_restore_sound = true;

        listener_paused = AudioListener.pause;
        AudioListener.pause = true;
        listener_volume = AudioListener.volume;
        AudioListener.volume = 0;
    }

    void RestoreSound() {
        if(!need_to_restore_sound) return;
        AudioListener.pause = listener_paused;
        AudioListener.volume = listener_volume;
        need_to_restore_sound = false;
    }

    IEnumerator RestoreSoundCoroutine() {
        // Waits one frame before restoring.
        yield return null;
        RestoreSound();
    }

}
