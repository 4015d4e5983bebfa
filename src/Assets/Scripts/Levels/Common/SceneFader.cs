/*
 * Fades a full-screen tinted quad in or out over flash_duration seconds and, after a fade-in,
 * loads the scene at levelID. In Start, a direction of 0 starts a fade-out, from full tint to
 * clear. Any other direction goes through LoadScene, which plays the flash sound, fades sounds and
 * starts a fade-in. FadeUpdate draws the quad at the end of each frame until the elapsed time
 * passes flash_duration. After a fade-in it then calls LoadLevelAndCleanup, which can also be
 * called on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Beldero.Utils;
using Beldero.Utils.Audio;

using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneFader : MonoBehaviour
{
  /// <summary>
  /// Scene build index to load; a negative value makes LoadLevelAndCleanup skip the load.
  /// </summary>
  public int levelID;
  /// <summary>
  /// 0 means idle, and in Start it selects the fade-out; positive fades in toward the load,
  /// negative fades out.
  /// </summary>
  public int direction;
  public bool fade_sounds = true;

  public AudioClip flash_sound;
  public float flash_duration = 0.2f;
  public Color flash_color = Color.white;
  public Shader flash_shader;
  private Material flash_material = null;
  /// <summary>
  /// Time.time when the current fade began; the fade's alpha is the elapsed time divided by
  /// flash_duration.
  /// </summary>
  private float flash_time_start = -1;

  public void LoadScene(int levelID = -1)
  {
    // A negative argument keeps the levelID already set on the component.
    if(levelID >= 0) {
      this.levelID = levelID;
    }
    if(flash_sound != null) {
      ScenarioUtils.PlaySound(flash_sound);
    }
    direction = 1;
    flash_time_start = Time.time;
    StartCoroutine(FadeUpdate());
    if(fade_sounds) {
      // Passes the negated flash duration to SoundFader.FadeAll.
      SoundFader.FadeAll(-flash_duration);
    }
  }

  private void Start()
  {
    GC.Collect();
    Resources.UnloadUnusedAssets();
    if(flash_material == null) {
      if(flash_shader == null) {
        flash_shader = Shader.Find("Unlit/TintedTextureShader");
      }
      flash_material = new Material(flash_shader).MarkGC(true);
    }
    if(direction == 0) {
      direction = -1;
      flash_time_start = Time.time;
      StartCoroutine(FadeUpdate());
    } else {
      LoadScene(levelID);
    }
  }

  private IEnumerator FadeUpdate()
  {
    while(direction != 0) {
      yield return new WaitForEndOfFrame();
      float flash_time = Time.time - flash_time_start;
      // Example: with flash_duration 0.2 and 0.05 s elapsed, alpha is 0.25; when fading out it
      // becomes 0.75.
      float alpha = Mathf.Clamp01(flash_time / flash_duration);
      if(direction < 0) alpha = 1 - alpha;

      if(alpha > 0) {
        flash_material.color = flash_color.SetA(flash_color.a * alpha);
        flash_material.SetPass(0);
        GL.PushMatrix();
        GL.LoadOrtho();
        GL.Begin(GL.QUADS);
        GL.TexCoord2(0, 0); GL.Vertex3(0, 0, 0);
        GL.TexCoord2(0, 1); GL.Vertex3(0, 1, 0);
        GL.TexCoord2(1, 1); GL.Vertex3(1, 1, 0);
        GL.TexCoord2(1, 0); GL.Vertex3(1, 0, 0);
        GL.End();
        GL.PopMatrix();
      }

      // The load happens only after the elapsed time exceeds the duration, so the last frame drawn
      // is fully tinted; setting direction to 0 ends the loop.
      if(flash_time > flash_duration) {
        if(direction > 0) {
          LoadLevelAndCleanup(levelID, pre : true, post : true);
        }
        direction = 0;
      }
    }
  }

  public static void LoadLevelAndCleanup(int levelID, bool pre = false, bool post = false)
  {
    if(pre) {
      ManualCleanup();
      RuntimeAssets.GCCollect();
    }

    if(levelID >= 0) {
      SceneManager.LoadScene(levelID);
    }

    if(post) {
      RuntimeAssets.GCCollect();
      GC.Collect();
      Resources.UnloadUnusedAssets();
    }
  }

  private static void ManualCleanup()
  {
    // A copied list is walked so the loop does not depend on the query result while components and
    // their objects are destroyed; null entries are skipped.
    foreach(var cd in new List<ContourDrawable>(SceneObjects.Components<ContourDrawable>(true))) {
      if(cd == null) continue;
      var go = cd.gameObject;
      cd.Dispose(false);
      Destroy(cd);
      Destroy(go);
    }
  }
}
