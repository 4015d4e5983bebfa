/*
 * A button that opens the store page for the full version, optionally behind a parental gate, and
 * then broadcasts the get-full-version close event. In a Lite build where the full version is
 * already installed, the touch is stopped and an fvtAction CreateUIView event is broadcast
 * instead.
 */
using UnityEngine;
using FullInspector;

[DisallowMultipleComponent]
public class GetFullVersionButton : ButtonWidget 
{
	[InspectorMargin(16)]
	[InspectorCategory("Action")]
	[InspectorHeader("Переход в стор на полную версию приложения")]
	public bool checkShowUIView = false;
	[InspectorCategory("Action")]
	[InspectorTooltip("Если false то позволяет блокировать обработку Touch через AppState.Instance.lockWidgets")]
	public bool ignoreLockWidget = false;	
	[InspectorTooltip("Отпралять сообщение в PM: MG_GFV_BUTTON_DO_TOUCH")]
	[InspectorShowIf("usingPlayMaker")]
	[InspectorCategory("Action")]
	public bool broadcastDoTouchPMEvent = false;

	[InspectorCategory("Action")]
	public bool checkFullVersion = true;	
	
	//////////////////////////////
	
	bool StartFVT()
	{
		AppSettings appSettings = AppSettings.instance;
		if(appSettings.appInfo.activeAppType == MageAppType.Lite && 
			SysUtilsProxy.AppIsInstalled(appSettings.appInfo.GetFullVersionAppUrl()))
		{
			if(Messenger.eventTable.ContainsKey(AppState.EventTypes.fvtAction))
			{
				Messenger.Broadcast<FVTAction>(AppState.EventTypes.fvtAction, FVTAction.CreateUIView);
			}
			return true;
		}
		return false;
	}
	protected override bool DoBreakTouch()
	{
		AppState appState = AppState.instance;
		// The touch is blocked if the widget cannot execute, if checkShowUIView is set and a view
		// is showing, or if widgets are locked and this button does not ignore the lock.
		bool condition = !widgetSettings.canExecute || (checkShowUIView && appState.IsShowUIView)
			|| (appState.lockWidgets && ! ignoreLockWidget);
		if(condition) return true;
		if(checkFullVersion) 
		{
			// StartFVT returns true only when it redirects, which also blocks the store touch.
			return StartFVT(); 
		}
		return false;
	}
	protected override void DoTouch() 
	{
		if(widgetSettings.parentalGate)
		{
			// With the gate on, the store opens and the close event is sent only from the gate's
			// success callback.
			AppState.Instance.parentalGateSvc.CreateUIView(delegate(MonoBehaviour p) {
				Application.OpenURL(AppSettings.instance.appInfo.GetFullVersionUri());
				if(Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvCloseUIView))
				{
					Messenger.Broadcast(AppState.EventTypes.gfvCloseUIView);
				}
			});
		}
		else
		{
			Application.OpenURL(AppSettings.instance.appInfo.GetFullVersionUri());
			if(Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvCloseUIView))
			{
				Messenger.Broadcast(AppState.EventTypes.gfvCloseUIView);
			}
		}
	}
}
