using UnityEngine;

/// <summary>
/// Full version tracking of a Lite app: on fvtAction(CreateUIView) (GetFullVersionButton when the full
/// version is installed) it closes the Get Full Version UIView and switches to the full version app.
/// </summary>
public class FVTSwitchAppController : GlobalSingletonBehaviour<FVTSwitchAppController> {

	void SwitchToFullVersion()
	{
		AppSettings.AppInformation appInfo = AppSettings.instance.appInfo;
		string appUrl = appInfo.GetFullVersionAppUrl ();
		if (!SysUtilsProxy.AppIsInstalled (appUrl)) {
			return;
		}

		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.gfvCloseUIView)) {
			Messenger.Broadcast (AppState.EventTypes.gfvCloseUIView);
		}
		SysUtilsProxy.OpenApp (appUrl, true);
	}

	#region Messenger handler

	void OnAction(FVTAction action)
	{
		if (action == FVTAction.CreateUIView) {
			SwitchToFullVersion ();
		}
	}

	#endregion

	#region GlobalSingletonBehaviour

	protected override void DoAwake()
	{
		base.DoAwake ();
		Messenger.AddListener<FVTAction> (AppState.EventTypes.fvtAction, OnAction);
	}

	protected override void DoDestroy()
	{
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.fvtAction)) {
			Messenger.RemoveListener<FVTAction> (AppState.EventTypes.fvtAction, OnAction);
		}
		base.DoDestroy ();
	}

	#endregion
}
