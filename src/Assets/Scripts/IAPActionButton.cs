using UnityEngine;
using FullInspector;

// Button of the InApp UIView (UI/InAppUIViewControl): Purchase, Restore or Close, run by IAPProxyService
[DisallowMultipleComponent]
public class IAPActionButton : ButtonWidget {

	[InspectorMargin(16), InspectorCategory("IAP"), InspectorHeader("Параметры IAP:")]
	public IAPAction action = IAPAction.Close;

	protected override bool DoBreakTouch() {
		return !widgetSettings.canExecute || GlobalSingletonBehaviour<IAPProxyService>.instance.isClosingView;
	}

	protected override void DoTouch() {
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.iapAction)) {
			Messenger.Broadcast(AppState.EventTypes.iapAction, action);
		}
	}
}
