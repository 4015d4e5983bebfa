/*
 * Fades a full-screen quad tinted with flash_color over flash_duration, drawn after each frame by
 * the FadeUpdate coroutine with GL. Negative direction lowers alpha to clear, positive raises it,
 * 0 ends the loop. Start runs a fade-out when direction is 0; other scripts start a fade by
 * setting the static dir, which Update copies into direction before restarting the timer and
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using Beldero.Utils;

public class ScreenFader : MonoBehaviour
{
	public int direction;
	public static int dir = 0;
	public float flash_duration = 0.5f;

	private float flash_time_start = -1;
	
	public bool fade_sounds;

	/// <summary>
	/// Static copy of flash_duration, set in Start.
	/// </summary>
	public static float FD;
	public Color flash_color = Color.white;
	public AudioClip flash_sound;
	public Shader flash_shader;
	private Material flash_material;
	
	void Start()
	{
		FD = flash_duration;
		GC.Collect ();
		Resources.UnloadUnusedAssets ();

		if (flash_material == null)
		{
			if (flash_shader == null)
				flash_shader = Shader.Find ("Unlit/TintedTextureShader");

			flash_material = RuntimeAssets.MarkGC (new Material(flash_shader), true);
		}
		// at the start, we're fading in=>out
		if( 0 == direction)
		{
			direction = -1;
			flash_time_start = Time.time;
			StartCoroutine(FadeUpdate());
		}
	}
		
	private IEnumerator FadeUpdate()
	{
		while(0 != direction)
		{
			// support only screen-space
			yield return new WaitForEndOfFrame();
			float flash_time = Time.time - flash_time_start;

			// With flash_duration 0.5, at 0.1 s alpha is 0.2, or 0.8 when fading out.
			float alpha = Mathf.Clamp01(flash_time / flash_duration);
			if(direction < 0) alpha = 1.0f-alpha;

			if(flash_time < flash_duration && alpha > 0.0f)
			{
				if (flash_material == null)
				{
					if (flash_shader == null)
						flash_shader = Shader.Find ("Unlit/TintedTextureShader");

					flash_material = RuntimeAssets.MarkGC (new Material(flash_shader), true);
				}
				// prepare material
				flash_material.color = flash_color.SetA(flash_color.a*alpha);
				
				flash_material.SetPass(0);

		
				// draw flash
				GL.PushMatrix();
				// LoadOrtho maps 0..1 to the whole screen, so the unit quad covers the viewport.
				GL.LoadOrtho();
				GL.Begin(GL.QUADS);
				
				GL.TexCoord2(0, 0);
				GL.Vertex3(0.0F, 0.0F, 0.0F);
				
				GL.TexCoord2(0, 1);
				GL.Vertex3(0.0F, 1f, 0.0F);
				
				GL.TexCoord2(1, 1);
				GL.Vertex3(1f, 1f, 0.0F);
				
				GL.TexCoord2(1, 0);
				GL.Vertex3(1f, 0.0F, 0.0F);
				
				GL.End();
				GL.PopMatrix();
			}

			if(flash_time > flash_duration)
			{
				// flash_time_start is not reset, so a direction above 1 only counts down one per
				// frame, drawing nothing, until it reaches 0.
				if(direction>1)
				{
					direction --;
				}
				else
				{
					direction = 0;
				}
			}
		}
	}

	void Update()
	{
		if (ScreenFader.dir != 0) 
		{
			direction = ScreenFader.dir;
			ScreenFader.dir = 0;
			flash_time_start = Time.time;
			StopAllCoroutines();
			StartCoroutine(FadeUpdate());
		}
	}
}
