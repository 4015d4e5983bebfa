using System;
using UnityEngine;

// Item of the cross-promotion UIView: shows one app of CPStateController.appDataHolder and keeps its store link
[DisallowMultipleComponent]
public class CPAppItemInfo : MonoBehaviour
{
	[NonSerialized]
	public string uriInStore = string.Empty;

	// shows app index; < 0 if there is no such app or its icon is missing
	public int UpdateItemInfo(int index)
	{
		var apps = CPStateController.Instance.appDataHolder.Apps;
		if (index < 0 || index >= apps.Count)
		{
			uriInStore = string.Empty;
			return -1;
		}

		CP31AppInfo app = apps[index];
		uriInStore = app.uriInStore;

		Texture2D icon = string.IsNullOrEmpty(app.icon) ? null : Resources.Load<Texture2D>(app.icon);
		if (icon == null)
			return -1;
		Renderer iconRenderer = GetComponent<Renderer>();
		if (iconRenderer != null)
			iconRenderer.material.mainTexture = icon;
		return index;
	}
}
