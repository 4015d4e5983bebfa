using UnityEngine;

// Hot banner of the cross-promotion UIView: shows the first app marked hot
[DisallowMultipleComponent]
public class CPAppHotInfo : CPAppItemInfo
{
	// < 0 if there is no hot app to show
	public int UpdateAppInfo()
	{
		var apps = CPStateController.Instance.appDataHolder.Apps;
		for (int i = 0; i < apps.Count; i++)
		{
			if (apps[i].hot)
				return UpdateItemInfo(i);
		}
		return UpdateItemInfo(-1);
	}
}
