/*
 * Button that opens another app by its key. It shows localAppLink or storeAppLink depending on
 * whether AppDomainController reports that app as installed. From Awake to Destroy it can listen
 * for adChangeStateAppLink to keep that display current. On touch it forces a fresh check and then
 * calls GoAppLink, behind the parental gate UI when required.
 */
using UnityEngine;
using FullInspector;

public class OpenAppLinkButton : ButtonWidget
{
	[InspectorCategory("Action"), InspectorMargin(16)]
	public string appKey;
	[InspectorCategory("Action"), InspectorTooltip("Сделать актиным GameObject, когда AppLink локальная(приложение установленно)")]
	public GameObject localAppLink;
	[InspectorCategory("Action"), InspectorTooltip("Сделать актиным GameObject, когда AppLink магазтна(приложение не установленно)")]
	public GameObject storeAppLink;
	[InspectorCategory("Action"), InspectorMargin(16), InspectorTooltip("Если false то позволяет блокировать обработку Touch через AppState.Instance.lockWidgets")]
	public bool ignoreLockWidget;
	[InspectorCategory("Action")]
	public bool addListenerRefreshAppLink = true;
	private MageAppType _appType;
	private bool _appIsInstalled;

	protected bool AppIsInstalled
	{
		set
		{
			_appIsInstalled = value;

			if (localAppLink != null)
			{
				localAppLink.SetActive(_appIsInstalled);
			}
			if (storeAppLink != null)
			{
				storeAppLink.SetActive(!_appIsInstalled);
			}
			// The gate is on only when the app is missing and this app's type is Full; for
			// example, a Lite build with the app missing gets no gate.
			widgetSettings.parentalGate = !_appIsInstalled;

			//если это не брэнд Full, то parentalGate=false
			widgetSettings.parentalGate = widgetSettings.parentalGate && _appType == MageAppType.Full;
		}
	}

	/// <summary>
	/// Events for other keys are ignored.
	/// </summary>
	private void OnRefreshAppLink(string a_appKey, bool isInstalled)
	{
		if (appKey == a_appKey)
		{
			AppIsInstalled = isInstalled;
		}
	}

	#region WidgetAbstract

	#region Unity engine callback

	protected override void DoAwake()
	{
		_appType = AppSettings.instance.appInfo.activeAppType;
		if (addListenerRefreshAppLink)
			Messenger.AddListener<string, bool>(AppState.EventTypes.adChangeStateAppLink, OnRefreshAppLink);
	}

	#endregion
	protected override void DoStart()
	{
		AppIsInstalled = AppDomainController.instance.AppIsInstalled(appKey);
	}

	protected override bool DoBreakTouch()
	{
		// The touch is blocked while widgets are locked, unless ignoreLockWidget is set, and
		// whenever canExecute is false.
		return (!ignoreLockWidget && AppState.instance.lockWidgets) || !widgetSettings.canExecute;
	}

	protected override void DoTouch()
	{
		// The forced check refreshes the parentalGate value before it is read below.
		AppIsInstalled = AppDomainController.instance.AppIsInstalled(appKey, true);

		if (widgetSettings.parentalGate)
		{
			AppState.instance.parentalGateSvc.CreateUIView(p => { AppDomainController.instance.GoAppLink(appKey); });
		}
		else
		{
			AppDomainController.instance.GoAppLink(appKey);
		}
	}

	protected override void DoDestroy()
	{
		// Removal happens only if the event type is still present in the table.
		if (addListenerRefreshAppLink && Messenger.eventTable.ContainsKey(AppState.EventTypes.adChangeStateAppLink))
			Messenger.RemoveListener<string, bool>(AppState.EventTypes.adChangeStateAppLink, OnRefreshAppLink);
	}

	#endregion
}
