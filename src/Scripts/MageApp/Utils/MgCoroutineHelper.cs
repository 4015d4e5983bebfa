/*
 * Iterators for StartCoroutine that wait some seconds, some frames or until the end of the frame,
 * then run a callback.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>Coroutines for StartCoroutine: wait, then call back</summary>
public static class MgCoroutineHelper {

	public static IEnumerator WaitThenCallback(float seconds, Action callback)
	{
		yield return new WaitForSeconds (seconds);
		callback ();
	}

	/// <summary>
	/// Zero or negative frames call back as soon as the coroutine starts; 2 calls back two frames
	/// later.
	/// </summary>
	public static IEnumerator WaitThenCallback(int frames, Action callback)
	{
		for (int i = 0; i < frames; i++) {
			yield return null;
		}
		callback ();
	}

	public static IEnumerator WaitEndOfFrameThenCallback(Action callback)
	{
		yield return new WaitForEndOfFrame ();
		callback ();
	}
}
