/*
 * Runs on a camera and saves the rendered screen as a timestamped PNG under the persistent data
 * path, then plays a sound and draws a flash. GrabFrame arms a capture that the next OnPostRender
 * performs. The pixels are read into a ThreadedImageSaver that encodes on a pool thread. The
 * static saver is shared by all instances and marks an encode as busy. It is cleared once the
 * Registration coroutine sees it registered, which means added to the Android gallery on that
 * platform, or once HardResetPeriod seconds pass.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Beldero.Utils;
using Beldero.Utils.Audio;

using UnityEngine;
using UnityEngine.SceneManagement;

using Hjg.Pngcs;


public class Screenshotter : MonoBehaviour
{
  public string path = string.Empty;
  public bool grab = false;
  public bool ensure_dirs = false;

  public AudioClip flash_sound;
  public int flash_min_frames = 2;
  public float flash_duration = 0.15f, flash_duration_in = 0.02f;
  public Color flash_color = Color.white;
  public Shader flash_shader;
  [NonSerialized] private Material flash_material = null;
  [NonSerialized] private float flash_time_start = 0;
  [NonSerialized] private bool do_flash = false;
  [NonSerialized] private int flash_state = 0;

  [NonSerialized] private int culling_mask = -1;
  [NonSerialized] private Camera cam = null;

  [NonSerialized] private float farClipPlane = 0, nearClipPlane = 0;

  private void Start()
  {
    cam = GetComponent<Camera>();
    culling_mask = cam.cullingMask;
    farClipPlane = cam.farClipPlane;
    nearClipPlane = cam.nearClipPlane;
    StartCoroutine(Registration());
  }

  public void GrabFrame(string path, bool ensure_dirs = false)
  {
    grab = true;
    this.path = path;
    this.ensure_dirs = ensure_dirs;
    
    // Starts the countdown of full-alpha frames right away, ahead of the capture.
    flash_state = flash_min_frames;
  }

  private void OnPostRender()
  {
    // Pixels are read before the flash quad is drawn in the same call, so the capture holds the
    // frame without the flash. A grab requested while a save is busy stays pending until the saver
    // clears.
    if(grab & ScreenshotEncodingState == EncodingState.inactive) {
      grab = false;
      ScreenshotEncode();
      Audio.PlaySound(flash_sound);
      do_flash = true;
      flash_time_start = Time.time;
      flash_state = flash_min_frames;
      flash_duration_in = 0;
    }

    float alpha = 0;

    if(do_flash) {
      // Example: with flash_duration 0.15 and no fade-in, alpha is 1 - 0.05/0.15 ≈ 0.67 at 0.05 s,
      // and the flash ends after 0.15 s.
      float dt = Time.time - flash_time_start;
      if(dt > flash_duration) {
        do_flash = false;
      } else {
        flash_duration_in = 0;
        if(dt < flash_duration_in) {
          if(flash_duration_in > 0) {
            alpha = dt / flash_duration_in;
          } else {
            alpha = 1;
          }
        } else {
          float fade_duration = flash_duration - flash_duration_in;
          if(fade_duration > 0) {
            alpha = 1 - (dt - flash_duration_in) / fade_duration;
          }
        }
      }
    }

    // While flash_state counts down, alpha is forced to 1 and the clip planes are narrowed to
    // 0.01–0.02. After that, the values saved in Start are restored each frame.
    if(flash_state > 0) {
      alpha = 1;
      flash_state--;
      cam.farClipPlane = 0.02f;
      cam.nearClipPlane = 0.01f;
    } else {
      cam.farClipPlane = farClipPlane;
      cam.nearClipPlane = nearClipPlane;
    }

    if(alpha > 0) {
      if(flash_material == null) {
        if(flash_shader == null) {
          flash_shader = Shader.Find("Unlit/TintedTextureShader");
        }
        flash_material = new Material(flash_shader).MarkGC(true);
      }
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
  }

  public static class EncodingState { public const int inactive = 0, encoding = 1; }
  private static ThreadedImageSaver saver;
  private static float HardResetPeriod = 6f;
  private static float HardResetTime = 0;

  /// <summary>
  /// Reading this property drops a saver older than HardResetPeriod, so a save that never registers
  /// blocks new grabs for at most about 6 s.
  /// </summary>
  public static int ScreenshotEncodingState
  {
    get
    {
      if(Time.time > HardResetTime) saver = null;
      return saver != null ? EncodingState.encoding : EncodingState.inactive;
    }
  }

  private void ScreenshotEncode()
  {
    if(ScreenshotEncodingState != EncodingState.inactive) return;
    HardResetTime = Time.time + HardResetPeriod;
    saver = new ThreadedImageSaver(path, ensure_dirs);

    // RGB24 gives 3 bytes per pixel, matching rowsize in Save. ReadPixels copies from the active
    // render target, so it is called from OnPostRender after the camera has drawn.
    Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
    tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
    saver.bytes = tex.GetRawTextureData();
    saver.width = tex.width;
    saver.height = tex.height;
    Destroy(tex);

    // Only the copied bytes and the size are handed to the pool thread; the texture is already
    // destroyed.
    ThreadPool.QueueUserWorkItem(saver.Save, null);
  }

  private IEnumerator Registration()
  {
    // Polls every 0.5 s for as long as the component exists, so the gallery step runs on the main
    // thread.
    while(this) {
      if(saver != null && saver.Register()) {
        saver = null;
      }
      yield return new WaitForSeconds(0.5f);
    }
  }

  private class ThreadedImageSaver
  {
    public string path;
    public bool ensure_dir;

    public byte[] bytes;
    public int width, height;

    public IEnumerator registrator = null;

    public bool processed = false;

    public ThreadedImageSaver(string local_path, bool ensure_dir)
    {
      path = System.IO.Path.Combine(Application.persistentDataPath, AddFileSuffix(local_path));
      this.ensure_dir = ensure_dir;
    }

    /// <summary>
    /// Appends the local time as yyyy-MM-dd_HH-mm-ss plus three-digit milliseconds and .png. An
    /// empty file name falls back to the last segment of the persistent data path, then to
    /// "screenshot".
    /// </summary>
    private static string AddFileSuffix(string path)
    {
      string folder, filename;
      FileUtils.SplitPath(path, out folder, out filename, false);
      if(string.IsNullOrEmpty(filename)) {
        filename = System.IO.Path.GetFileName(Application.persistentDataPath);
      }
      if(string.IsNullOrEmpty(filename)) {
        filename = "screenshot";
      }
      DateTime dt = DateTime.Now;
      string suffix = dt.ToString("yyyy-MM-dd_HH-mm-ss");
      suffix += "-" + dt.Millisecond.ToString("000");
      return System.IO.Path.Combine(folder, filename + "_" + suffix + ".png");
    }

    public void Save(object thread_obj)
    {
      if(ensure_dir) {
        FileUtils.EnsureDir(path, is_file : true);
      }
      int w = width;
      int h = height;
      int rowsize = w * 3;
      ImageInfo imgInfo = new ImageInfo(w, h, 8, false);
      PngWriter writer = FileHelper.CreatePngWriter(path, imgInfo, true);
      ImageLine line = new ImageLine(imgInfo);
      for(int i = 0; i < h; i++) {
        // Texture rows run bottom-up, so PNG row i reads source row h-1-i. t starts one byte early
        // because each pre-increment reads the next byte. Example: w=2, h=2 gives rowsize 6, and
        // PNG row 0 reads bytes 6..11.
        int t = (h - 1 - i) * rowsize - 1;
        for(int j = 0; j < w; j++) {
          ImageLineHelper.SetPixel(line, j, bytes[++t], bytes[++t], bytes[++t]);
        }
        writer.WriteRow(line, i);
      }
      writer.End();
      bytes = null;
      // Sets processed only after the file exists; Register checks that flag from the main thread.
      Thread.Sleep(500);
      while(!System.IO.File.Exists(path)) {
        Thread.Sleep(500);
      }
      processed = true;
    }

    /// <summary>
    /// Advances the gallery enumerator one step per call and returns true once it has finished.
    /// </summary>
    public bool Register()
    {
      if(!processed) return false;
      if(registrator == null) {
        registrator = GalleryHelper.Registrator(path);
      }
      bool valid = registrator.MoveNext();
      return !valid;
    }
  }

  private static class GalleryHelper
  {
    [ThreadStatic] private static AndroidJavaClass obj;

    /// <summary>
    /// On Android, calls addImageToGallery once per step until it returns non-zero or 30 attempts
    /// pass; on other platforms the enumerator ends at once.
    /// </summary>
    public static IEnumerator Registrator(string path, int attempts = 30)
    {
      if(Application.platform == RuntimePlatform.Android) {
        if(obj == null) {
          obj = new AndroidJavaClass("com.secondfury.galleryscreenshot.MainActivity");
        }
        while(attempts > 0) {
          int res = obj.CallStatic<int>("addImageToGallery", path);
          if(res != 0) {
            attempts = 0;
          }
          yield return null;
          attempts--;
        }
      }
    }
  }
}
