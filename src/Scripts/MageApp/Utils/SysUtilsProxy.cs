using UnityEngine;

/// <summary>Other apps on the device (Android PackageManager)</summary>
public static class SysUtilsProxy {

	static AndroidJavaObject GetActivity()
	{
		AndroidJavaClass player = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		return player.GetStatic<AndroidJavaObject> ("currentActivity");
	}

	static AndroidJavaObject GetLaunchIntent(AndroidJavaObject activity, string appUri)
	{
		if (activity == null) {
			return null;
		}
		AndroidJavaObject pm = activity.Call<AndroidJavaObject> ("getPackageManager");
		if (pm == null) {
			return null;
		}
		return pm.Call<AndroidJavaObject> ("getLaunchIntentForPackage", appUri);
	}

	public static bool AppIsInstalled(string appUri)
	{
		if (string.IsNullOrEmpty (appUri)) {
			return false;
		}
		return GetLaunchIntent (GetActivity (), appUri) != null;
	}

	public static bool OpenApp(string appUri, bool newTask)
	{
		AndroidJavaObject activity = GetActivity ();
		AndroidJavaObject intent = GetLaunchIntent (activity, appUri);
		if (intent == null) {
			return false;
		}
		if (newTask) {
			intent.Call<AndroidJavaObject> ("addFlags", 0x10000000); // FLAG_ACTIVITY_NEW_TASK
		}
		activity.Call ("startActivity", intent);
		return true;
	}
}
