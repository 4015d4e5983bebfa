/*
 * Base for components that change themselves by UI language: Awake runs the subclass setup,
 * applies AppState's current language, then follows langUI broadcasts until the object is
 * destroyed.
 */
using UnityEngine;

public class BaseLangSwitcher : MonoBehaviour  {
	
	virtual protected void OnChangeLangUI(MageAppUILang newLang) { }

	virtual protected void DoInitAwake() { }
	
	// CALLBACKS
	
	private void Awake() {
		DoInitAwake();
		OnChangeLangUI(GlobalSingletonBehaviour<AppState>.instance.CurrentLang);
		Messenger.AddListener<MageAppUILang>(AppState.EventTypes.langUI, OnChangeLangUI);

	}

	private void OnDestroy() {
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.langUI)) {
			Messenger.RemoveListener<MageAppUILang>(AppState.EventTypes.langUI, OnChangeLangUI);
		}
	}
}
