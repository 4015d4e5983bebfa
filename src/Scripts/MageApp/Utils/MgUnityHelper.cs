using UnityEngine;

public static class MgUnityHelper {

	/// <summary>
	/// Settings asset from Resources: subPath + name (ext is the asset file's extension in the project);
	/// a missing asset gives a new instance with the defaults.
	/// </summary>
	public static T CreateFromResources<T>(string subPath, string name, string ext) where T : ScriptableObject
	{
		T asset = Resources.Load<T> (subPath + name);
		if (asset == null) {
			Debug.LogWarning (MgUnityExtension.AddTime ("MgUnityHelper: no asset " + subPath + name + ext));
			asset = ScriptableObject.CreateInstance<T> ();
		}
		return asset;
	}

	/// <summary>Platform the app runs on; in the editor, the platform it is built for (Android)</summary>
	public static RuntimePlatform GetRuntimePlatform()
	{
		switch (Application.platform) {
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.LinuxEditor:
			return RuntimePlatform.Android;
		}
		return Application.platform;
	}
}
