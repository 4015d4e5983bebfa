/*
 * A button that closes the cross-promo view by broadcasting the close event, but only when
 * something listens for it. Pressing Escape triggers the same touch unless a parental gate is
 * showing.
 */
using UnityEngine;
using System;
using FullInspector;

[DisallowMultipleComponent]
public class CPUIViewClose : ButtonWidget 
{
	[InspectorMargin(16)]
	[InspectorHeader("Закрытие Cross-Promo UIView:")]
	[InspectorCategory("Action")]
	public bool callUnloadAssets = false;
	[InspectorCategory("Action")]
	public bool ignoreLockWidget = false;
	
	protected override bool DoBreakTouch()
	{
		// The touch is blocked while the widget may not execute, or while widgets are globally
		// locked and this button does not ignore the lock.
		if(!widgetSettings.canExecute) return true;
		return AppState.Instance.lockWidgets && !ignoreLockWidget;
	}
	protected override void DoTouch() 
	{
		if(Messenger.eventTable.ContainsKey(AppState.EventTypes.cpCloseUIView))
		{
			Messenger.Broadcast(AppState.EventTypes.cpCloseUIView);
			// A button that ignores the global lock disables itself after one close, so repeated
			// presses send only one event.
			if(ignoreLockWidget) widgetSettings.canExecute = false;
		}
	}
	protected override void DoDestroy()
	{
		if(callUnloadAssets) 
		{
			Resources.UnloadUnusedAssets();
		}
	}
	private void Update()
	{
		if(Input.GetKeyUp (KeyCode.Escape))
		{
			if(!AppState.Instance.IsShowParentalGate)
			{
				Input.ResetInputAxes();
				Touch();
			}
		}
	}
}
