/*
 * A singleton that owns at most one get-full-version view and drives it through Messenger events.
 * The create event loads a prefab chosen by the current language, instantiates it, adds its mode
 * bits to AppState.UIViewMode, and broadcasts whether creation succeeded. The close event waits
 * timeWaitBeforeClose, then releases the view and broadcasts the after-close event. isClosingView
 * is true during that wait.
 */
using UnityEngine;

public class GFVController : GlobalSingletonBehaviour<GFVController>
{
	GameObject _gfvUIViewInstance = null;
	MageAppUIViewMode _gfvUIViewMode = MageAppUIViewMode.Default;
	private bool __isclosing = false;
	
	bool CreateUIView(GameObject parentUIView)
	{
		// Creation fails while a view exists or a mode is still set, which keeps only one view at
		// a time.
		if(_gfvUIViewInstance != null || _gfvUIViewMode != MageAppUIViewMode.Default) return false;

		AppSettings.UISettings ui = AppSettings.instance.UI;
		System.Collections.Generic.Dictionary<MageAppUILang, string> dictPrefabs = AppSettings.instance.IAP.GetFullVersionUriPrefabs;
		// The prefab path comes from the current language, with ui.defaultLang passed as the
		// fallback key.
		string currentPrefabAssetsPath = dictPrefabs.SafeGetByDefKey(AppState.Instance.CurrentLang, ui.defaultLang);
		GameObject prefab = Resources.Load(currentPrefabAssetsPath) as GameObject;
		if(prefab == null) return false;
		_gfvUIViewInstance = GameObject.Instantiate(prefab) as GameObject;
		_gfvUIViewMode = AppSettings.instance.IAP.GetFullVersionViewMode;
		// These bits are ORed in here and masked out again in RealaseUIView.
		AppState.Instance.UIViewMode |= _gfvUIViewMode;
		_gfvUIViewInstance.name = prefab.name;
		if(parentUIView)
		{
			_gfvUIViewInstance.transform.parent = parentUIView.transform;
			_gfvUIViewInstance.transform.localPosition = prefab.transform.localPosition;
			_gfvUIViewInstance.transform.localScale = prefab.transform.localScale;
		}
		return true;
	}
	void OnCreateUIView(GameObject parentUIView)
	{
		bool result = CreateUIView(parentUIView);
		if(Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvShowUIView))
		{
			Messenger.Broadcast<bool>(AppState.EventTypes.gfvShowUIView, result);
		}
	}
	public bool isClosingView { get{return __isclosing; } }
	void OnCloseUIView()
	{
		// Repeated close requests during the wait, or with no view present, are ignored.
		if(__isclosing || _gfvUIViewInstance == null) return;
		__isclosing = true;
		
		AppSettings.IAPSettings scIap = AppSettings.instance.IAP;
		StartCoroutine(MgCoroutineHelper.WaitThenCallback(scIap.timeWaitBeforeClose, delegate { 
			if(RealaseUIView() && Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvAfterCloseUIView))
			{
				Messenger.Broadcast(AppState.EventTypes.gfvAfterCloseUIView); 
			}
			__isclosing = false;
		}));
	}
	public bool RealaseUIView()
	{
		AppState.Instance.UIViewMode &= ~_gfvUIViewMode;
		// The result is true only if a view mode had been set, that is, only after a successful
		// create.
		bool result = _gfvUIViewMode != MageAppUIViewMode.Default;
		_gfvUIViewMode = MageAppUIViewMode.Default;
		
		if(_gfvUIViewInstance != null)
		{
			Destroy(_gfvUIViewInstance);
			_gfvUIViewInstance = null;
		}
		return result;
	}
	protected override void DoAwake()
	{
		Messenger.AddListener<GameObject>(AppState.EventTypes.gfvCreateUIView, OnCreateUIView);
		Messenger.AddListener(AppState.EventTypes.gfvCloseUIView, OnCloseUIView);
	}
	protected override void DoDestroy()
	{
		// Listeners are removed only while their event key is still in the table.
		if(Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvCreateUIView))
		{
			Messenger.RemoveListener<GameObject>(AppState.EventTypes.gfvCreateUIView, OnCreateUIView);
		}
		if(Messenger.eventTable.ContainsKey(AppState.EventTypes.gfvCloseUIView))
		{
			Messenger.RemoveListener(AppState.EventTypes.gfvCloseUIView, OnCloseUIView);
		}
	}
}
