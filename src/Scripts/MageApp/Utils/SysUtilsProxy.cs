/*
 * Checks for and launches other installed Android apps through the Java bridge. GetActivity
 * fetches the current activity, GetLaunchIntent asks its package manager for a launch intent, and
 * both public methods treat a missing intent as an app that is not installed.
 */
using UnityEngine;

/// <summary>Other apps on the device (Android PackageManager)</summary>
public static class SysUtilsProxy {

	static AndroidJavaObject GetActivity()
	{
		using AndroidJavaClass player = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		return player.GetStatic<AndroidJavaObject> ("currentActivity");
	}

	/// <summary>Launch intent of the installed app (package appUri), else null</summary>
	static AndroidJavaObject GetLaunchIntent(AndroidJavaObject activity, string appUri)
	{
		using AndroidJavaObject pm = activity.Call<AndroidJavaObject> ("getPackageManager");
		AndroidJavaObject intent = pm.Call<AndroidJavaObject> ("getLaunchIntentForPackage", appUri);
		// Only an intent whose package equals appUri exactly is returned; any other is disposed.
		if (intent == null || intent.Call<string> ("getPackage") != appUri) {
			intent?.Dispose ();
			return null;
		}
		return intent;
	}

	public static bool AppIsInstalled(string appUri)
	{
		// A null or empty uri counts as not installed, with no Java call.
		if (string.IsNullOrEmpty (appUri)) {
			return false;
		}
		using AndroidJavaObject activity = GetActivity ();
		using AndroidJavaObject intent = GetLaunchIntent (activity, appUri);
		return intent != null;
	}

	public static bool OpenApp(string appUri, bool newTask)
	{
		using AndroidJavaObject activity = GetActivity ();
		using AndroidJavaObject intent = GetLaunchIntent (activity, appUri);
		if (intent == null) {
			return false;
		}
		if (newTask) {
			// addFlags returns a Java reference to the intent, released right away.
			intent.Call<AndroidJavaObject> ("addFlags", 0x10000000).Dispose (); // FLAG_ACTIVITY_NEW_TASK
		}
		activity.Call ("startActivity", intent);
		return true;
	}
}
