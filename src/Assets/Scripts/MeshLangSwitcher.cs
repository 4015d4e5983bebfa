/*
 * Swaps the object's mesh and texture by UI language, loading Resources assets named after the
 * GameObject plus the language. Each asset is tried for the language, then for "uni" when uniMode
 * is on, then for AppSettings' default language string. A missing asset leaves the current one in
 * place.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class MeshLangSwitcher : BaseLangSwitcher  {

	public string rootTextureLocation = "UI/Textures";
	public string rootMeshLocation = "UI/Meshes";
	[Tooltip("Использовать режим выбора текстур и мешей с префиксом _uni для языков с неполной локализацией")]
	public bool uniMode = false;
	
	// PRIVATE

	private Renderer _renderer;

	// OVERRIDE

	protected override void DoInitAwake() {
		_renderer = GetComponent<Renderer>();
	}

	protected override void OnChangeLangUI(MageAppUILang newLang) {
		string path = string.Empty;		
		// langName is the enum value's name. Example: object Sign with value X looks for
		// UI/Meshes/Sign_X_mesh, or Sign_uni_mesh when uniMode is on and X is not fully supported.
		string langName = Enum.GetName(newLang.GetType(), newLang);
		if (uniMode && !MgCommonUtils.IsFullSupportLang(newLang)) {
			langName = "uni";
		}
		if (!string.IsNullOrEmpty(rootMeshLocation)) {		
			path = rootMeshLocation + "/" + name + "_" + langName + "_mesh";
			var mesh = Resources.Load<Mesh>(path);
			if (mesh == null) {
				// Mesh fallbacks use their own variable, so the texture lookup below starts again
				// from the requested language.
				string meshLangName = langName;
				if (uniMode && meshLangName != "uni") {
					meshLangName = "uni";
					path = rootMeshLocation + "/" + name + "_" + meshLangName + "_mesh";					
					mesh = Resources.Load<Mesh>(path);					
				}
				if (mesh == null) {
					meshLangName = AppSettings.instance.UI.defaultLangStr;
					path = rootMeshLocation + "/" + name + "_" + meshLangName + "_mesh";
					mesh = Resources.Load<Mesh>(path);
				}
			}

			if (mesh != null) {
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null) {
					// A MeshFilter is added when absent so the loaded mesh can be shown.
					mf = gameObject.AddComponent<MeshFilter>();
				}
				mf.sharedMesh = mesh;
			}
		}
		if (!string.IsNullOrEmpty(rootTextureLocation)) {
			path = rootTextureLocation + "/" + name + "_" + langName;
			var t2d = Resources.Load<Texture2D>(path);
			if (t2d == null) {
				if (uniMode && langName != "uni") {
					langName = "uni";
					path = rootTextureLocation + "/" + name + "_" + langName;
					t2d = Resources.Load<Texture2D>(path);
				}
				if (t2d == null) {
					langName = AppSettings.instance.UI.defaultLangStr;
					path = rootTextureLocation + "/" + name + "_" + langName;
					t2d = Resources.Load<Texture2D>(path);
				}
			}
			// langName now holds the language the texture was loaded under, or the default after a
			// total miss, so the alpha map matches it. Example: Sign_X is missing and Sign_uni is
			// found, so Sign_uni_MainTex_Alpha is loaded.
			path = rootTextureLocation + "/" + name + "_" + langName + "_MainTex_Alpha";
			var t2da = Resources.Load<Texture2D>(path);
			if (t2d != null) {
				if (_renderer == null) {
					_renderer = GetComponent<Renderer>();
				}
				if (_renderer != null) {
					// Renderer.material gives this renderer its own material instance, so other
					// objects that share the material keep their texture.
					_renderer.material.mainTexture = t2d;
					if (t2da != null) {
						if (_renderer.material.HasProperty("_MainTex_Alpha")) {
							_renderer.material.SetTexture("_MainTex_Alpha", t2da);
						}
					}
				}
			}
		}
	}
}
