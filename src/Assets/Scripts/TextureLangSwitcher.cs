/*
 * Swaps the renderer's main texture by UI language. It loads from rootLocation a texture named
 * after the GameObject and the language, falling back to "uni" in uniMode and then to the default
 * language. An optional second alpha texture goes to _MainTex_Alpha or, if the material lacks
 * that, to _AlphaMap.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class TextureLangSwitcher : BaseLangSwitcher  {

	public string rootLocation = "UI/Textures";
	[Tooltip("Использовать режим выбора текстур с префиксом _uni для языков с неполной локализацией")]
	public bool uniMode = false;
	
	// PRIVATE

	Renderer _renderer;

	// OVERRIDE

	protected override void DoInitAwake() {
		_renderer = GetComponent<Renderer>();
	}

	protected override void OnChangeLangUI(MageAppUILang newLang) {
		if (string.IsNullOrEmpty(rootLocation)) {
			return;
		}
		string langName = Enum.GetName(newLang.GetType(), newLang);
		if (uniMode && !MgCommonUtils.IsFullSupportLang(newLang)) {
			langName = "uni";
		}
		
		string path = rootLocation + "/" + name + "_" + langName;
		var t2d = Resources.Load<Texture2D>(path);
		// Each fallback overwrites langName, so the alpha lookup follows the texture actually
		// found.
		if (t2d == null) {
			if (uniMode && langName != "uni") {
				langName = "uni";
				path = rootLocation + "/" + name + "_" + langName;
				t2d = Resources.Load<Texture2D>(path);
			}
			if (t2d == null) {
				langName = AppSettings.instance.UI.defaultLangStr;
				path = rootLocation + "/" + name + "_" + langName;
				t2d = Resources.Load<Texture2D>(path);			
			}
		}
		// Второй разрешающий альфа канал
		path = rootLocation + "/" + name + "_" + langName + "_Alpha";
		var t2da = Resources.Load<Texture2D>(path);
		// If no texture is found at any step, the material is left unchanged and no alpha map is
		// applied.
		if (t2d != null) {
			if (_renderer == null) {
				_renderer = GetComponent<Renderer>();
			}
			if (_renderer != null) {
				_renderer.material.mainTexture = t2d;
				if (t2da != null) {
					if (_renderer.material.HasProperty("_MainTex_Alpha")) {
						_renderer.material.SetTexture("_MainTex_Alpha", t2da);
					} else if (_renderer.material.HasProperty("_AlphaMap")) {
						_renderer.material.SetTexture("_AlphaMap", t2da);
					}
				}
			}
		}
	}
}
