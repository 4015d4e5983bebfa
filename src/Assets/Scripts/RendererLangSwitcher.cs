/*
 * Enables or disables renderers by UI language. Objects in the first dictionary render only while
 * their key is the current language, and objects in the second render only while it is not.
 * DoInitAwake looks up each object's Renderer once, and every language change toggles those cached
 * renderers.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

[DisallowMultipleComponent]
public class RendererLangSwitcher : BaseLangSwitcher {

	[Serializable]
	public class RendererLangSwitcherSettings : BaseObject {
		[InspectorComment(CommentType.None, "Словарь объектов из которых активируется для активного языка")] 
		public Dictionary<MageAppUILang, GameObject> activateRendererCurrLang;
		[InspectorComment(CommentType.None, "Словарь объектов из которого активируются для неактивных языков")] 
		public Dictionary<MageAppUILang, GameObject> deactivateRendererCurrLang;
	}
	[InspectorMargin(16), InspectorHeader("Параметры Lang Switcher:")]
	public RendererLangSwitcherSettings settings;

	// PRIVATE
	[NonSerialized]
	private Dictionary<MageAppUILang, Renderer> _activateRenderers = new Dictionary<MageAppUILang, Renderer>();
	[NonSerialized]
	private Dictionary<MageAppUILang, Renderer> _deactivateRenderers = new Dictionary<MageAppUILang, Renderer>();

	// OVERRIDE
	
	protected override void OnChangeLangUI(MageAppUILang newLang) {
		// Example: first dictionary with keys A and B, language A: A's renderer is on and B's is
		// off.
		foreach (var r in _activateRenderers) {
			r.Value.enabled = r.Key == newLang;
		}
		foreach (var r in _deactivateRenderers) {
			r.Value.enabled = r.Key != newLang;
		}		
	}
	
	protected override void DoInitAwake() {
		Renderer r;
		if (settings.activateRendererCurrLang != null) {
			foreach (var item in settings.activateRendererCurrLang) {
				// Entries with no object or no Renderer are skipped and never toggled.
				if (item.Value != null) {
					r = item.Value.GetComponent<Renderer>();
					if (r != null) {
						_activateRenderers.Add(item.Key, r);
					}
				}
			}
		}
		if (settings.deactivateRendererCurrLang != null) {
			foreach (var item in settings.deactivateRendererCurrLang) {
				if (item.Value != null) {
					r = item.Value.GetComponent<Renderer>();
					if (r != null) {
						_deactivateRenderers.Add(item.Key, r);
					}
				}
			}
		}		
	}
}
