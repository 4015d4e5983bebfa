/// <summary>
/// Full version tracking (start-up form): in a Lite app whose full version is installed,
/// fvtAction switches to the full version.
/// </summary>
public class FVTSwitchAppController : GlobalSingletonBehaviour<FVTSwitchAppController> {

	string _fullVersionAppUrl;

	void OnFVTAction(FVTAction action)
	{
		if (action == FVTAction.CreateUIView && SysUtilsProxy.AppIsInstalled (_fullVersionAppUrl)) {
			SysUtilsProxy.OpenApp (_fullVersionAppUrl, true);
		}
	}

	protected override void DoAwake()
	{
		base.DoAwake ();

		_fullVersionAppUrl = AppSettings.instance.appInfo.GetFullVersionAppUrl ();
		Messenger.AddListener<FVTAction> (AppState.EventTypes.fvtAction, OnFVTAction);
	}

	protected override void DoDestroy()
	{
		if (Messenger.eventTable.ContainsKey (AppState.EventTypes.fvtAction)) {
			Messenger.RemoveListener<FVTAction> (AppState.EventTypes.fvtAction, OnFVTAction);
		}
		base.DoDestroy ();
	}
}
