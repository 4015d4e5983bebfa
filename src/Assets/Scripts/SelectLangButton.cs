/*
 * A button that sets AppState's current language to its lang; touching it while that language is
 * already active does nothing.
 */
using System;
using UnityEngine;
using FullInspector;

[DisallowMultipleComponent]
public class SelectLangButton : ButtonWidget {
	
	[InspectorMargin(16), InspectorCategory("Action"), InspectorHeader("Параметры Select Lang:")]
	public MageAppUILang lang;

	private AppState _appState;

	// КОМПОНЕНТ

	protected override void DoAwake() {
		_appState = GlobalSingletonBehaviour<AppState>.instance;
	}

	// METHODS

	protected override bool DoBreakTouch() {
		return lang == _appState.CurrentLang;
	}
	
	protected override void DoTouch() {		
		_appState.CurrentLang = lang;
	}
}
