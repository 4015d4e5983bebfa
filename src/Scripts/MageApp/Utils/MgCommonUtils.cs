using UnityEngine;

public static class MgCommonUtils {

	/// <summary>Camera orthographic size the UI views are made for (768 px high)</summary>
	public const float baseOrtographicSizeToUI = 384f;

	static MageAppAspectRatio _screenAspect = MageAppAspectRatio.AspectOthers;
	static bool _hasScreenAspect;

	#region aspect

	/// <summary>Aspect ratio of the camera, or of the screen when camera is null</summary>
	public static MageAppAspectRatio GetAspectRatio(Camera camera)
	{
		if (camera == null && _hasScreenAspect) {
			return _screenAspect;
		}
		float aspect = camera != null ? camera.aspect : (float)Screen.width / Screen.height;
		if (aspect < 1f) {
			aspect = 1f / aspect; // portrait
		}
		MageAppAspectRatio result = MageAppAspectRatio.AspectOthers;
		if (Mathf.Abs (aspect - 4f / 3f) < 0.02f) {
			result = MageAppAspectRatio.Aspect4by3;
		} else if (Mathf.Abs (aspect - 1.5f) < 0.02f) {
			result = MageAppAspectRatio.Aspect3by2;
		} else if (Mathf.Abs (aspect - 1.6f) < 0.02f) {
			result = MageAppAspectRatio.Aspect16by10;
		} else if (Mathf.Abs (aspect - 16f / 9f) < 0.02f) {
			result = MageAppAspectRatio.Aspect16by9;
		}
		if (camera == null) {
			_screenAspect = result;
			_hasScreenAspect = true;
		}
		return result;
	}

	public static int GetAspectRatioToIndex(Camera camera)
	{
		return (int)GetAspectRatio (camera);
	}

	/// <summary>Forget the screen's aspect (after a resize or rotation)</summary>
	public static void ResetAspect()
	{
		_hasScreenAspect = false;
		_screenAspect = MageAppAspectRatio.AspectOthers;
	}

	#endregion

	#region apps

	/// <summary>Uri that opens the app on the device: the package on Android, the url scheme on iOS</summary>
	public static string GetAppLocalUri(string appId)
	{
		if (MgUnityHelper.GetRuntimePlatform () == RuntimePlatform.IPhonePlayer) {
			return appId + "://";
		}
		return appId;
	}

	/// <summary>Opens the app's page in the store</summary>
	public static void GetAppInStore(string appId)
	{
		Application.OpenURL (AppSettings.instance.appInfo.GetUriInStore (appId));
	}

	#endregion

	/// <summary>Languages with the full localisation (the others use the "uni" art)</summary>
	public static bool IsFullSupportLang(MageAppUILang lang)
	{
		return lang == MageAppUILang.en || lang == MageAppUILang.ru || lang == MageAppUILang.cn;
	}

	/// <summary>
	/// Puts a plane object facing the camera, z in front of its near clip plane;
	/// fitScreen: scales it (a unit quad) to cover the camera's view there.
	/// </summary>
	public static void SetObjectPlane(GameObject obj, bool fitScreen, Camera camera, float z)
	{
		if (camera == null) {
			camera = Camera.main;
		}
		float distance = camera.nearClipPlane + z;
		Transform t = obj.transform;
		t.position = camera.transform.position + camera.transform.forward * distance;
		t.rotation = camera.transform.rotation;
		if (fitScreen) {
			float height = camera.orthographic ? 2f * camera.orthographicSize
				: 2f * distance * Mathf.Tan (0.5f * camera.fieldOfView * Mathf.Deg2Rad);
			t.localScale = new Vector3 (height * camera.aspect, height, 1f);
		}
	}
}
