/*
 * Opens an info panel behind a screen fade when touched, optionally behind a parental gate.
 * DoTouch broadcasts cpStampAction with Show and false. It then either asks the gate service
 * (OnAction on success, the same broadcast with true on refusal) or calls OnAction directly.
 * OnAction fades out, waits, creates the view and fades back in. The view comes either from a
 * per-language prefab loaded from Resources and parented under parentUIView, or from a
 * cpCreateUIView broadcast. Touch is refused while AppState shows a UI view or locks widgets.
 */
using Mage.Effects;
using UnityEngine;
using System;
using System.Collections.Generic;
using FullInspector;


[DisallowMultipleComponent]
public class InfoButton : ButtonWidget
{

	[System.Serializable]
	public class InfoButtonSettings : BaseObject
	{
		[InspectorOrder(5.5f)]
		[InspectorHidePrimary]
		[SerializeField]
		private Dictionary<MageAppUILang, string> _uriPrefabs;

		[ShowInInspector]
		[InspectorOrder(3.0f)]
		[InspectorShowIf("customInfoUIView")]
		public Dictionary<MageAppUILang, string> UriPrefabs
		{ 
			// A null or empty map is replaced on read by one mapping en, ru and cn to the same
			// path, so lookups always find entries.
			get
			{
				if (_uriPrefabs == null || _uriPrefabs.Count < 1)
					_uriPrefabs = new Dictionary<MageAppUILang, string>()
						{
							{MageAppUILang.en, "UI/InfoUIViewControl"},
							{MageAppUILang.ru, "UI/InfoUIViewControl"},
							{MageAppUILang.cn, "UI/InfoUIViewControl"}
						};

				return _uriPrefabs;
			}
			set
			{
				_uriPrefabs = value;
			}
		}

		[InspectorOrder(4f)]
		public GameObject parentUIView;

		[InspectorOrder(1.0f)]
		public bool customInfoUIView = true;

		[InspectorComment(CommentType.Info, "Необходимо сбрасывать значение флага infoUIViewMode при закрытии infoUIView, например скриптом CloseUIView")]
		[InspectorOrder(2.0f)]
		[InspectorShowIf("customInfoUIView")]
		public MageAppUIViewMode infoUIViewMode = MageAppUIViewMode.InfoView;

		[InspectorOrder(5.1f)]
		public float fadingOutTime = .5f;

		[InspectorOrder(5.2f)]
		public float fadingInTime = .5f;
	}

	[InspectorMargin(18)]
	[InspectorHeader("Настройки InfoView")]	
	[InspectorCategory("Action")]
	public InfoButtonSettings infoSettings;
	static Action<MonoBehaviour> ok;

	bool CreateUIView(GameObject parentUIView)
	{
		
		// The key is AppState's current language, with the default UI language from AppSettings
		// passed as the second key.
		var uriPref = infoSettings.UriPrefabs.SafeGetByDefKey(GlobalSingletonBehaviour<AppState>.instance.CurrentLang, AppSettings.instance.UI.defaultLang);
		// Portrait screens load a "_P" variant, e.g. "UI/InfoUIViewControl_P"; if that resource is
		// missing the method returns false without trying the landscape path.
		if (Screen.width < Screen.height)
			uriPref += "_P";
		var pref = Resources.Load(uriPref) as GameObject;
		if (pref == null)
			return false;

		var uiView = Instantiate(pref) as GameObject;
		// The mode flag is added only after a successful load; nothing in this class removes it.
		GlobalSingletonBehaviour<AppState>.instance.UIViewMode |= infoSettings.infoUIViewMode;
		uiView.name = pref.name;

		if (parentUIView)
		{
			// Local position and scale are copied from the prefab, so the view sits under its new
			// parent as the prefab lays it out.
			uiView.transform.parent = parentUIView.transform;
			uiView.transform.localPosition = pref.transform.localPosition;
			uiView.transform.localScale = pref.transform.localScale;
		}
		return true;
	}

	protected void OnAction()
	{
		MgScreenFaderController.Run(MageAppFadingMode.OutContinued, infoSettings.fadingOutTime);
		// Content is swapped 0.25 after the fade-out time (0.75 for the default 0.5), so the view
		// appears while the screen is faded out.
		StartCoroutine(
			MgCoroutineHelper.WaitThenCallback(infoSettings.fadingOutTime + 0.25f,
			() =>
			{
				if (infoSettings.customInfoUIView)  // мой основной вариант
					CreateUIView(infoSettings.parentUIView);
				else if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cpCreateUIView))
					Messenger.Broadcast(AppState.EventTypes.cpCreateUIView, infoSettings.parentUIView);

				MgScreenFaderController.Run(MageAppFadingMode.In, infoSettings.fadingInTime);
			})
		);
	}

	protected override void DoStart()
	{
		// Falls back to AppState's UIContainer only when none is set; if that is missing too, the
		// view is created without a parent.
		if (infoSettings.parentUIView == null)
		{
			var ui = GlobalSingletonBehaviour<AppState>.instance.UIContainer;
			if (ui)
				infoSettings.parentUIView = ui;
		}

	}
	// break calling touch
	protected override bool DoBreakTouch()
	{
		return !widgetSettings.canExecute
			|| GlobalSingletonBehaviour<AppState>.instance.IsShowUIView
			|| GlobalSingletonBehaviour<AppState>.instance.lockWidgets;
	}

	protected override void DoTouch()
	{
		// Выключем скрытие кнопок
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cpStampAction))
			Messenger.Broadcast(AppState.EventTypes.cpStampAction, CPStampAction.Show, false);
		
		// проверяем надо ли запускать parent gate скрипт
		if (widgetSettings.parentalGate)
		{

			GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.CreateUIView(
				p => {
					OnAction();
				},
				r => {
					// Включем скрытие кнопок
					if (Messenger.eventTable.ContainsKey(AppState.EventTypes.cpStampAction))
						Messenger.Broadcast(AppState.EventTypes.cpStampAction, CPStampAction.Show, true);
				}
				);
		}
		else {
			// запускаем событие присоедения панели в основную сцену к UIContainer
			OnAction();
		}
	}

}
