/*
 * Shows one GameObject per UI language from a dictionary set in the inspector and hides the rest.
 * It applies the current language on Awake and follows langUI broadcasts after that.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

[DisallowMultipleComponent]
public class ObjectLangSwitcher : MonoBehaviour {

	[Serializable]
	public class ObjectLangSwitcherSettings : BaseObject {
		[InspectorMargin(18), InspectorComment("словарь локализации объектов")]
		public Dictionary<MageAppUILang, GameObject> langObjects;

	}

	public ObjectLangSwitcherSettings settings;

	// PRIVATE

	MageAppUILang _curentLang;
	
	// METHODS
	
	void OnChangeLangUI(MageAppUILang newLang) {
		if (settings.langObjects == null) {
			return;
		}
		// A repeated notice for the language already shown does nothing.
		if (_curentLang == newLang) {
			return;
		}
		// A language with no entry falls back to AppSettings' default language, whose object is
		// shown instead; if that has no entry either, every object is hidden.
		_curentLang = settings.langObjects.ContainsKey(newLang) ? newLang : AppSettings.instance.UI.defaultLang;
		foreach (var l in settings.langObjects.Keys) {
			if (settings.langObjects[l] != null) {
				settings.langObjects[l].SetActive(_curentLang == l);
			}
		}
	}
	
	// CALLBACKS
	
	private void Awake() {
		OnChangeLangUI(GlobalSingletonBehaviour<AppState>.instance.CurrentLang);
		Messenger.AddListener<MageAppUILang>(AppState.EventTypes.langUI, OnChangeLangUI);

	}
	
	private void OnDestroy() {
		if (Messenger.eventTable.ContainsKey(AppState.EventTypes.langUI)) {
			Messenger.RemoveListener<MageAppUILang>(AppState.EventTypes.langUI, OnChangeLangUI);
		}
	}
}
