using System;
using UnityEngine;

// One promoted app of the cross-promotion list (CPAppDataHolder.Apps)
[Serializable]
public class CP31AppInfo
{
	// names of the CPUIViewControl children that show an app
	public const string bannerName = "AppHotBanner";
	public const string appItemName = "AppItemFirst";

	public string appId;
	public string title;
	[Tooltip("Resources path of the icon texture")]
	public string icon;
	public string uriInStore;
	[Tooltip("Shown in the hot banner")]
	public bool hot;
}
