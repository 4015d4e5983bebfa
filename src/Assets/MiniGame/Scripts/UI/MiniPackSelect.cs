/*
 * Pack buttons act as one radio group through the static _selectionButton. Selecting a button
 * hides its renderer and enlarges its first child, and the button selected before is restored.
 * Selection comes from a touch, which also broadcasts "MiniOnClickPack" with packIndex, or from a
 * "MiniOnSelectPack" broadcast that matches packIndex.
 */
using UnityEngine;
using Beldero.Utils;
using FullInspector;

public class MiniPackSelect : ButtonWidget {
	
	[InspectorHeader("Параметры MiniPack Select")]
	[InspectorMargin(16)]
	[InspectorCategory("Action")]
	public Vector3 scaleSelectionBtn = new Vector3(1.2f, 1.2f, 1);
	
	[InspectorCategory("Action")]
	public int packIndex;
	
	private static GameObject _selectionButton = null;

	private AppState _appState;

	protected override void DoAwake() {
		_appState = AppState.Instance;
		
		Messenger.AddListener<int>("MiniOnSelectPack", OnSelectPack);
	}
	
	/// <summary>
	/// Touches are ignored while this button is hidden (already selected), a UI view is open, or a
	/// pack is moving.
	/// </summary>
	protected override bool DoBreakTouch() {
		return !GetComponent<Renderer>().enabled || _appState.IsShowUIView || MiniGalleryController.isMovingPack;
	}
	
	protected override void DoTouch() {
		if (_appState.IsShowUIView) {
			return;
		}
		
		DoSelectPack();
		
		// The broadcast is sent only if some listener has registered the event.
		if (Messenger.eventTable.ContainsKey("MiniOnClickPack")) {
			Messenger.Broadcast("MiniOnClickPack", packIndex, 0);
		}
	}

	void OnDestroy() {
		if (Messenger.eventTable.ContainsKey("MiniOnSelectPack")) {
			Messenger.RemoveListener<int>("MiniOnSelectPack", OnSelectPack);
		}
	}
	
	void OnSelectPack(int index) {
		if (index == packIndex && !MiniGalleryController.isMovingPack) {
			DoSelectPack();
		}
	}
	
	void DoSelectPack() {
		// A hidden renderer means this button is already selected, so selecting it again does
		// nothing.
		if (!GetComponent<Renderer>().enabled) {
			return;
		}
		
		Transform t;
		if (_selectionButton) {
			t = _selectionButton.transform.GetChild(0);
			t.localScale = Vector3.one;
			
			_selectionButton.GetComponent<Renderer>().enabled = true;
		}
		
		_selectionButton = gameObject;
		
		GetComponent<Renderer>().enabled = false;
		
		t = transform.GetChild(0);
		t.localScale = scaleSelectionBtn;
	}
}
