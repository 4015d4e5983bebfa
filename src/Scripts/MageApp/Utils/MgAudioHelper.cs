/*
 * Plays the UI click at Camera.main's position, or at the origin when there is no main camera. The
 * clip is cached once it loads; a failed load is tried again on each call.
 */
using UnityEngine;

public static class MgAudioHelper {

	static AudioClip _click;

	/// <summary>Plays the UI click sound of AppSettings.UI</summary>
	public static void Click(float volume = 1f)
	{
		if (_click == null) {
			_click = Resources.Load<AudioClip> (AppSettings.instance.UI.UriClick);
			if (_click == null) {
				return;
			}
		}
		Camera cam = Camera.main;
		AudioSource.PlayClipAtPoint (_click, cam != null ? cam.transform.position : Vector3.zero, volume);
	}
}
